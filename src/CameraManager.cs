/*
 * Finds the main camera and all Cinemachine virtual cameras lazily, sorts them by tag into main,
 * game-over and locked slots, and retargets the view by enabling one of them. Each property getter
 * calls Init, so the first access does the scene search; SetActiveVirtualCamera and
 * SetCameraTarget index m_vcameras directly and need Init to have run first. Shakes raise the
 * Perlin noise gain of the brain's active virtual camera for a while on a coroutine hosted by
 * Globals. Camera magnets register here so the player can be tested against all of them.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;

public class CameraManager
{
    private Camera mainCamera;
    private CinemachineVirtualCamera mainVirtualCamera;
    private CinemachineVirtualCamera lockedVirtualCamera;
    private CinemachineVirtualCamera gameOverVirtualCamera;
    
    private CinemachineVirtualCamera[] m_vcameras;
    
    /// <summary>
    /// These static indices are overwritten by Init with each camera's position in the array from
    /// FindObjectsOfType; the defaults hold only until then.
    /// </summary>
    public static int MainVirtualCameraIndex = 0;
    public static int LockedVirtualCameraIndex = 1;
    public static int GameOverVirtualCameraIndex = 2;
    public const string GAME_OVER_VIRTUAL_CAMERA_TAG = "GameOver VirtualCamera";

    public Camera MainCamera
    {
        get
        {
            Init();
            return mainCamera;
        }
    }
    
    public CinemachineBrain Brain => MainCamera.GetComponent<CinemachineBrain>();

    public CinemachineVirtualCamera MainVirtualCamera
    {
        get
        {
            Init();
            return mainVirtualCamera;
        }
    }

    public CinemachineVirtualCamera LockedVirtualCamera
    {
        get
        {
            Init();
            return lockedVirtualCamera;
        }
    }
    
    public CinemachineVirtualCamera GameOverVirtualCamera
    {
        get
        {
            Init();
            return gameOverVirtualCamera;
        }
    }
    
    public void Init()
    {
        // The search runs only while mainCamera is null, so once a camera is found it is not
        // repeated.
        if (mainCamera == null)
        {
            mainCamera = Camera.main;

            m_vcameras = GameObject.FindObjectsOfType<CinemachineVirtualCamera>();
            for (int i = 0; i < m_vcameras.Length; i++)
            {
                if (m_vcameras[i].CompareTag("MainVirtualCamera"))
                {
                    mainVirtualCamera = m_vcameras[i];
                    MainVirtualCameraIndex = i;
                }
                else if (m_vcameras[i].CompareTag(GAME_OVER_VIRTUAL_CAMERA_TAG))
                {
                    gameOverVirtualCamera = m_vcameras[i];
                    GameOverVirtualCameraIndex = i;
                }
                else
                {
                    // Any virtual camera without the main or game-over tag lands here; if several
                    // do, the last one in the array wins.
                    lockedVirtualCamera = m_vcameras[i];
                    LockedVirtualCameraIndex = i;
                }
            }
        }
    }

    internal void RegisterMagnet(CameraMagnet cameraMagnet)
    {
        // Duplicates are ignored, so a magnet registering twice is tested once.
        if (!magnetsInScene.Contains(cameraMagnet))
            magnetsInScene.Add(cameraMagnet);
    }

    public CinemachineVirtualCamera GetActiveVirtualCamera() => Brain.ActiveVirtualCamera as CinemachineVirtualCamera;
    
    public void SetActiveVirtualCamera(int position)
    {
        // Only the camera at position stays enabled; a position outside the array, e.g. 5 with
        // three cameras, disables all of them.
        for (int j = 0; j < m_vcameras.Length; j++)
        {
            if (j == position) m_vcameras[j].enabled = true;
            else m_vcameras[j].enabled = false;
        }
    }

    public void SetCameraTarget(GameObject gameObject, int cameraIndex)
    {
        SetActiveVirtualCamera(cameraIndex);
        m_vcameras[cameraIndex].Follow = gameObject.transform;
    }
    
    public void SetCameraTarget(GameObject gameObject)
    {
        // The player goes to the main camera and any other target to the locked camera.
        if (gameObject == Globals.Player.gameObject)
            SetCameraTarget(gameObject, MainVirtualCameraIndex);
        else
            SetCameraTarget(gameObject, LockedVirtualCameraIndex);
    }

    public void ResetCameraTarget()
    {
        SetCameraTarget(Globals.Player.gameObject);
    }
    
    public void Shake(int level)
    {
        // Levels 0 to 4 map to growing duration and gain, e.g. level 2 gives 0.2 seconds at gain
        // 0.6; any other level does nothing.
        switch (level)
        {
            case 0:
                Shake(0.1f, 0.05f);
                break;
            case 1:
                Shake(0.1f, 0.25f);
                break;
            case 2:
                Shake(0.2f, 0.6f);
                break;
            case 3:
                Shake(0.5f, 1);
                break;
            case 4:
                Shake(1f, 2f);
                break;
        }
    }

    private void Shake(float duration, float amplitude)
    {
        Globals.instance().StartCoroutine(DoShake(duration, amplitude));
    }

    private IEnumerator DoShake(float duration, float amplitude)
    {
        CinemachineBasicMultiChannelPerlin noise = GetVirtualCameraNoiseProfile();

        if (noise != null)
        {
            noise.m_AmplitudeGain = amplitude;

            yield return new WaitForSeconds(duration);

            // The gain goes back to 0, not to its earlier value, on the same noise component found
            // at the start.
            noise.m_AmplitudeGain = 0;
        }
    }

    private CinemachineBasicMultiChannelPerlin GetVirtualCameraNoiseProfile()
    {
        if (GetActiveVirtualCamera() != null)
        {
            return GetActiveVirtualCamera().GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        }
        return null;
    }
    
    
     private List<CameraMagnet> magnetsInScene= new List<CameraMagnet>();
    
    public bool IsPlayerInAnyMagnet()
    {
        foreach (var m in magnetsInScene)
        {
            if (m.IsPlayerInMagnet()) return true;
        }
        return false;
    }
}
