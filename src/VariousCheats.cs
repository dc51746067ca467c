/*
 * Debug cheats that are checked every frame. Update first looks up the player's move controller.
 * Then keys run the cheats: R refills life, L loads, P lowers TimeToFullStop, T teleports, and 1
 * and 2 save and load with no flag. It also applies an optional time-scale override. The public
 * flags turn each cheat on or off, and OnGUI shows the current TimeToFullStop while the P cheat is
 * active.
 */
using UnityEngine;

public class VariousCheats : MonoBehaviour
{
    public bool ReviveWithR = true;
    public bool LoadWithL = false;
    public bool SmoothnessWithP = true;
    public bool TeleportWithT = true;
    public Vector3 TeleportTo;
    [Header("Target FPS")] public bool targetFPSEnabled;
    public int targetFPS = 30;
    public bool timeScaleChange;
    public float timeScale = 1f;

    private float TimeToFullStopOriginal;
    private PlayerMoveController Move;

    private bool isInited;

    // Start is called before the first frame update
    void Start(){
        Init();
    }

    /// <summary>
    /// This is retried every frame until Globals.Player.move is non-null. Until then, the target
    /// FPS setting is applied again on each try.
    /// </summary>
    void Init(){
        if(!isInited){
            Move = Globals.Player.move;
            if(Move != null){
                isInited = true;
                // The wrap value is five times the starting TimeToFullStop, not the starting value
                // itself.
                TimeToFullStopOriginal = Move.TimeToFullStop * 5;
            }

            if(targetFPSEnabled){
                Application.targetFrameRate = targetFPS;
                QualitySettings.vSyncCount = 0;
            }
        }
    }

    // Update is called once per frame
    void Update(){
        Init();

        #region Full Health with R

        if(ReviveWithR && Input.GetKeyDown(KeyCode.R))
            Globals.Player.life.Refill(99);

        #endregion

        #region Load with L

        if(LoadWithL && Input.GetKeyDown(KeyCode.L))
            SaveSystem.instance.Load();

        #endregion

        #region Smoothness with P

        if(SmoothnessWithP && Move != null && Input.GetKeyDown(KeyCode.P)){
            // Each press subtracts 0.05. Example: a start of 0.2 gives a wrap value of 1.0.
            // Presses give 0.15, 0.10, 0.05, about 0, then -0.05, which is below -0.005 and resets
            // the value to 1.0.
            Move.TimeToFullStop = Move.TimeToFullStop - .05f;

            if(Move.TimeToFullStop < -.005f) Move.TimeToFullStop = TimeToFullStopOriginal;
        }

        #endregion

        #region Teleport with T

        if(TeleportWithT && Input.GetKeyDown(KeyCode.T)){
            Globals.Player.transform.position = TeleportTo;
        }

        #endregion

        #region Save & Load

        if(Input.GetKeyDown(KeyCode.Alpha1)) SaveSystem.instance.Save();

        if(Input.GetKeyDown(KeyCode.Alpha2)) SaveSystem.instance.Load();

        #endregion

        #region Time

        // This runs every frame while the flag is set, so it overrides any other change to
        // Time.timeScale.
        if(timeScaleChange){
            Time.timeScale = timeScale;
            // Scaling the fixed step with timeScale keeps physics at 50 steps per real second. For
            // example, a scale of 0.5 gives 0.01.
            Time.fixedDeltaTime = Time.timeScale * .02f;
        }

        #endregion
    }

    void OnGUI(){
        // Nothing to show until Init has found the player's move controller.
        if(!SmoothnessWithP || Move == null) return;

        int w = Screen.width,
            h = (int) (Screen.height * .05f); // Screen resioution, part of the screen for text

        // Text settings
        GUIStyle style = new GUIStyle();

        // The label starts 1.1 text heights from the top, spans the full width and is
        // right-aligned. Font size is 5% of the screen height.
        var rect = new Rect(2, h * 1.1f, w, h);
        style.alignment = TextAnchor.UpperRight;
        style.fontSize = h;
        style.normal.textColor = new Color(0f, 0f, .5f, 1.0f);

        // Text draw
        var text = string.Format("Smooth: {0:0.000}", Move.TimeToFullStop);

        GUI.Label(rect, text, style);
    }
}
