/*
 * Holds the per-scene UI: heart displays, the skip indicator, the pause menu, the save and loading
 * icons, and the eye-shutter effects. instance() finds the component with FindObjectOfType on
 * first use and caches it. The font chosen in the FontSwapper is applied in Start and again to
 * each pause menu it creates. Two flags keep the skip indicator's fades from overlapping, and a
 * shown indicator schedules its own hiding. DoSpecialEffect turns effect names into EyesShutter
 * calls on the main camera.
 */
using UnityEngine;
using UnityEngine.UI;


public class SceneUI : MonoBehaviour {
    private static SceneUI _instance;
    public HeartsAnimations playerHearts;
    public HeartsAnimations enemyHearts;
    public CanvasGroup escToSkipIndicator;
    public Transform pauseMenuContainer;
    public PauseMenu pauseMenuPrefab;
    public Image SaveIcon;
    public Image LoadingScreenIcon;
    [SerializeField]
    private FontSwapper fontSwapper;
    /// <summary>
    /// True while a fade is running. Show and hide both refuse to start while it is set.
    /// </summary>
    private bool escToSkipIndicatorTransitioning = false;
    /// <summary>
    /// Set once the fade-in reaches its threshold, and cleared when the fade-out reaches its own.
    /// </summary>
    private bool escToSkipIndicatorAppeared = false;

    public static SceneUI instance()
    {
        if (_instance == null)
        {
            // Cached. Unity's null check makes a destroyed instance trigger a new search.
            _instance = FindObjectOfType<SceneUI>();
            
        }

        return _instance;
    }

    public FontSwapper GetFontSwapper()
    {
        return fontSwapper;
    }

    // Use this for initialization
    void Start () {

        fontSwapper.ApplySelectedFontType();

    }
    /**
     * Apply font type to this scene UI instance, that is a prefab 
     * and therefore do not respond to the automatic process
     * **/
    public void ApplySelectedFontTypeOnSceneUIInstance()
    {
        fontSwapper.ApplySelectedFontType(gameObject);
    }

    public bool IsSkipIndicatorActive()
    {
        return escToSkipIndicatorAppeared;
    }

    public void ShowSkipIndicator()
    {
        // Does nothing if the indicator is already shown or a fade is running.
        if (IsSkipIndicatorActive() || escToSkipIndicatorTransitioning) return;
        escToSkipIndicatorTransitioning = true;
        // The callback's t is written to the alpha. At 0.45 or more the indicator counts as shown,
        // and HideSkipIndicator is queued through Utils.ExecuteDelayed with the argument 5.
        StartCoroutine(Anims.Lerp(0, 0.5f, 0.5f, true, 
            delegate(float t) {
                escToSkipIndicator.alpha = t;
                if (t >= 0.45f)
                {
                    escToSkipIndicatorAppeared = true;
                    escToSkipIndicatorTransitioning = false;
                    Utils.ExecuteDelayed(HideSkipIndicator, this, 5);
                }
            })
        );
    }

    public void HideSkipIndicator()
    {
        // Does nothing unless the indicator is shown and idle, so a queued hide that arrives
        // mid-fade is dropped.
        if (!IsSkipIndicatorActive() || escToSkipIndicatorTransitioning) return;
        escToSkipIndicatorTransitioning = true;
        StartCoroutine(Anims.Lerp(0.5f, 0, 0.5f, true,
            delegate (float t) {
                escToSkipIndicator.alpha = t;
                if (t <= 0.05f)
                {
                    escToSkipIndicatorAppeared = false;
                    escToSkipIndicatorTransitioning = false;
                }
            })
        );
    }

    public void OpenPauseMenu()
    {
        // Each call creates a new menu under pauseMenuContainer.
        PauseMenu menu = Instantiate(pauseMenuPrefab, pauseMenuContainer);
        // The font is applied before FadeIn starts.
        fontSwapper.ApplySelectedFontType(menu.gameObject);
        menu.FadeIn();
    }

    public void ShowSaveIcon(bool value)
    {
        SaveIcon.enabled = value;
    }

    public void ShowLoadingScreenIcon(bool value)
    {
        LoadingScreenIcon.enabled = value;
    }

    internal void DoSpecialEffect(string effect)
    {
        // Only the 16_9 effects use this curve; the EYE effects pass null. Unknown effect names do
        // nothing.
        AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        switch (effect)
        {
            case "EYE_OPEN":
                MoveEye(open: true, stretched: false, closeCompletely: true, null);
                break;
            case "16_9_OPEN":
                MoveEye(open: true, stretched: true, closeCompletely: false, curve);
                break;
            case "EYE_SHUT":
                MoveEye(open: false, stretched: false, closeCompletely: true, null);
                break;
            case "16_9_SHUT":
                MoveEye(open: false, stretched: true, closeCompletely: false, curve);
                break;

        }
    }

    private void MoveEye(bool open, bool stretched, bool closeCompletely, AnimationCurve curve)
    {
        Utils.LogVars(open, stretched);
        EyesShutter shutter = Camera.main.GetComponent<EyesShutter>();
        Utils.LogVars("boths");

        // The first argument is 20 for stretched effects and 1 otherwise.
        shutter.SetScale(stretched ? 20 : 1, 1);

        // Example: "16_9_SHUT" gives width 80, target 0 and the ease curve, while "EYE_SHUT" gives
        // 130, -50 and null. Both pass the same 2f.
        float width = stretched ? 80 : 130;
        float transitionTo = closeCompletely ? -50 : 0;
        if (open)
        {
            shutter.OpenEye(width, transitionTo, 2f, curve);
        }
        else
        {
            shutter.ShutEye(width, transitionTo, 2f, curve);
        }
    }
}
