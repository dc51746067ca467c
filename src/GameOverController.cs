/*
 * Runs the game-over sequence. Show turns off player collision, fades out the music, switches to a
 * tagged game-over camera and darkens the screen. It then opens a dialogue whose choice either
 * respawns the player at the current checkpoint or reloads the initial scene. Awake stores the
 * static instance so other code can reach it through GetInstance. The steps are spaced with
 * Utils.ExecuteDelayed, so their order depends on the delays passed to it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Cinemachine;

public class GameOverController : MonoBehaviour
{
    public const string GAME_OVER_CAMERA_TAG = "GameOver PlayerCamera";
    public float BGMFadeoutTime = 0.5f;

    public Image blackScreen;
    public AreaDialoguesCollection gameOverDiaogues;
    public SceneData initialScene;

    private bool isScreenActive;
    GameObject camGO;

    static GameOverController instance;

    public static GameOverController GetInstance() { return instance; }

    void Awake()
    {
        instance = this;

        // The tagged camera object must still be active here, because FindGameObjectWithTag skips
        // inactive objects. Start deactivates it only after this reference is held.
        camGO = GameObject.FindGameObjectWithTag(GAME_OVER_CAMERA_TAG);
        Debug.Log("awoken");
        gameOverDiaogues.Init(true);
    }

    void Start()
    {
        camGO.SetActive(false);
        Debug.Log("setactive = false");
    }

    public void Show()
    {
        Logger.Log("Died");
        AudioManager.FadeBGM(BGMFadeoutTime);

        Globals.PlayerCollider.enabled = false;
        camGO.SetActive(true);
        Debug.Log("setactive = true");

        Anims.ChangeAlpha(this, new Anims.Colorable(blackScreen), 0, 1, 2, 0, false);

        // With delay 1 the game-over virtual camera starts following the player. With delay 2 the
        // dialogue opens, after the darkening started above.
        Utils.ExecuteDelayed(() =>
        {
            var cam = Globals.CameraManager;
            cam.SetCameraTarget(Globals.Player.gameObject, CameraManager.GameOverVirtualCameraIndex);
        }, this, 1);

        Utils.ExecuteDelayed(() =>
        {
            SetGameOverVarActive();
        }, this, 2);
    }

    public void Hide()
    {
        Anims.ChangeAlpha(this, new Anims.Colorable(blackScreen), 1, 0, 0.5f, 0.5f, false);
        Utils.ExecuteDelayed(() =>
        {
            DisableCamera();
        }, this, 1);
    }

    void DisableCamera()
    {
        camGO.SetActive(false);
        Debug.Log("setactive = false");
    }

    void SetGameOverVarActive()
    {
        isScreenActive = true;
        gameOverDiaogues.SetDialogueToArea();
        // The end callback is registered before the dialogue is triggered, so the dialogue's end
        // is not missed.
        Globals.TextBoxController.SetOnDialogueEndDelegate(this.OnDialogueEnd);
        gameOverDiaogues.trigger.TriggerDialogue();
    }

    void OnDialogueEnd()
    {
        // Unregistered first so that later dialogues do not call back into the game-over logic.
        Globals.TextBoxController.UnregisterOnDialogueEndDelegate(this.OnDialogueEnd);

        // Choice 0 respawns the player. Any other choice fades the player out and loads the
        // initial scene through the save system.
        if (gameOverDiaogues.trigger.GetCurrentChoice() == 0)
        {
            Logger.Log("Chose: Get up and load");
            GetUpAndLoad();
        } else
        {
            Logger.Log("Chose: Reload title");
            Anims.ChangeAlpha(this, new Anims.Colorable(Globals.Player.renderer), 1, 0, 0.5f, 0, false);
            SceneLoader.instance.SaveSystemLoadScene(initialScene.sceneName, -1, Color.black);
        }

    }

    void GetUpAndLoad()
    {
        isScreenActive = false;
        var s = SceneAwaker.instance.sceneData;
        var b = s.areaBGMData;

        if(b)
        {
            AudioManager.PlayBGM(b, 0, b.maxVolume);
        }

        Globals.Player.SetCutsceneMode(true);
        var checkpointPoint = SaveSystem.instance.GetCurrentCheckpointSpawnPoint();
        Globals.Player.transform.position = checkpointPoint.transform.position;

        // The main camera is moved straight to the player, pulled back along -z by the game-over
        // framing distance, before the main virtual camera takes over at the respawn point.
        float camDist = Globals.CameraManager.GameOverVirtualCamera.GetCinemachineComponent<CinemachineFramingTransposer>().m_CameraDistance;
        Globals.CameraManager.MainCamera.transform.position =  Globals.Player.transform.position + new Vector3(0, 0,-camDist);
        Globals.CameraManager.SetCameraTarget(Globals.Player.gameObject, CameraManager.MainVirtualCameraIndex);

        Globals.PlayerCollider.enabled = true;
        Globals.Player.life.Refill();
        checkpointPoint.SetPlayerFacingDirection();

        // The object resets are deferred, and leaving cutscene mode is deferred by 2. Meanwhile
        // Hide fades the black screen and turns off the game-over camera after 1.
        Utils.ExecuteDelayed(() =>
        {
            CheckpointResetHandler.ResetObjectsOnCheckpointLoad();
        }, this);

        Utils.ExecuteDelayed(() =>
        {
            Globals.Player.grid.ExitGrid();
            Globals.Player.SetCutsceneMode(false);
        }, this, 2);
        Hide();
    }

}
