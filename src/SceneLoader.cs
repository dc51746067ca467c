/*
 * Keeps one persistent loader that moves the game between scenes. LoadSceneWithFade starts the
 * overlay fade and later calls LoadScene, which updates the current save state and records the
 * target scene data before handing off to ActualLoadScene. SaveSystemLoadScene clears the target
 * scene data and waits for a short overlay change instead. ActualLoadScene stores the spawn index
 * and blackout color in PersistentManager, then either loads the scene asynchronously or, for the
 * scene already open, ends cutscene mode and replays the transition in place. isLoading is raised
 * by each entry point and lowered only by OnSceneTransitionCompleted.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    private static SceneLoader _instance;
    /// <summary>
    /// Falls back to any loader already in the scene, then to a new GameObject with one added, so
    /// callers get an instance even when none was placed.
    /// </summary>
    public static SceneLoader instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<SceneLoader>();
                if (_instance == null)
                {
                    GameObject obj = new GameObject("SceneLoader");
                    _instance = obj.AddComponent<SceneLoader>();
                }
            }
            return _instance;
        }
    }

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (_instance != this)
        {
            // Only the duplicate component is destroyed; its GameObject stays.
            Destroy(this);
        }
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            // Clearing the reference lets the getter find or create a replacement later.
            _instance = null;
        }
    }

    public static bool isLoading { get; private set; }
    public virtual void LoadScene(SceneData sceneData, int spawnPointIndex, Color blackoutColor, bool alwaysReloadScene = false, Action onSceneAwokeCallback = null)
    {
        Logger.Log("LoadScene() for " + sceneData.sceneName);
        isLoading = true;

        SaveSystem.instance.UpdateCurrentSaveState();
        PersistentManager.instance.targetSceneData = sceneData;
        ActualLoadScene(sceneData.sceneName, spawnPointIndex, blackoutColor, alwaysReloadScene, onSceneAwokeCallback);
    }
    public virtual void LoadSceneWithFade(SceneData sceneData, int spawnPointIndex, Color blackoutColor, float blackoutTime, bool alwaysReloadScene = false, Action onSceneAwokeCallback = null)
    {
        Logger.Log("LoadSceneWithFade() for " + sceneData.sceneName);
        isLoading = true;

        Globals.ChangeScreenOverlay(blackoutColor, blackoutTime);
        // For a blackoutTime of 1, LoadScene runs 1.5 seconds after this call.
        Utils.ExecuteDelayed(() =>
        {
            LoadScene(sceneData, spawnPointIndex, blackoutColor, alwaysReloadScene, onSceneAwokeCallback);
        }, this, blackoutTime + 0.5f);
    }
    public virtual void SaveSystemLoadScene(string sceneName, int spawnPointIndex, Color blackoutColor, bool alwaysReloadScene = false, Action onSceneAwokeCallback = null)
    {
        Logger.Log("SaveSystemLoadScene() for " + sceneName);
        isLoading = true;

        PersistentManager.instance.targetSceneData = null;

        // With no Globals instance or no overlay there is nothing to fade, so the load starts at
        // once.
        if (Globals.instance() != null && Globals.instance().ScreenOverlay != null)
        {
            // The load waits for the overlay's completion callback rather than a fixed delay.
            Globals.ChangeScreenOverlay(blackoutColor, 0.5f, 0f, () =>
            {
                Debug.Log("Color Change Complete");
                ActualLoadScene(sceneName, spawnPointIndex, blackoutColor, alwaysReloadScene, onSceneAwokeCallback);
            });
            return;
        }

        ActualLoadScene(sceneName, spawnPointIndex, blackoutColor, alwaysReloadScene, onSceneAwokeCallback);
    }
    protected virtual void ActualLoadScene(string sceneName, int spawnPointIndex, Color blackoutColor, bool alwaysReloadScene = false, Action onSceneAwokeCallback = null)
    {
        PersistentManager.instance.targetSpawnPointIndex = spawnPointIndex;
        PersistentManager.instance.lastBlackoutColor = blackoutColor;
        // A null callback leaves any earlier stored callback in place rather than clearing it.
        if (onSceneAwokeCallback != null)
        {
            this.onSceneAwokeCallback = onSceneAwokeCallback;
        }

        // A different scene name, or alwaysReloadScene, forces a real load; otherwise the open
        // scene is kept and only its transition routine runs again.
        if (alwaysReloadScene || !sceneName.Equals(PersistentManager.instance.actualSceneData.sceneName))
        {
            PersistentManager.instance.sceneChangeFlag = true;
            Debug.Log(sceneName);
            SceneUI.instance()?.ShowLoadingScreenIcon(true);
            SceneManager.LoadSceneAsync(sceneName);
        }
        else
        {
            Globals.Player.SetCutsceneMode(false);
            SceneAwaker.instance.TransitionRoutine();
        }
    }


    /// <summary>
    /// Because isLoading is cleared only here, InitChangeScene ignores new requests until the
    /// transition reports completion.
    /// </summary>
    public static void OnSceneTransitionCompleted()
    {
        isLoading = false;
    }

    protected Action onSceneAwokeCallback;
    /// <summary>
    /// Runs the stored callback once and clears it, so a later scene awake does not repeat it.
    /// </summary>
    public virtual void SceneAwoke()
    {
        if (onSceneAwokeCallback != null)
        {
            onSceneAwokeCallback();
            onSceneAwokeCallback = null;
        }
    }
}
