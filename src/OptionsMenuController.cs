/*
 * Runs the options screen used both from the main menu and from an in-game pause menu. It shows
 * the resolution picker that matches the current screen mode, rewires keyboard and gamepad
 * navigation around it, and routes back and resume actions. Each SelectableOption registers itself
 * here from its Start, so the controller can later hide all their arrows. The option widgets also
 * call back in here for sound effects and screen-mode changes. When mainMenuController is not
 * linked, the controller treats itself as in-game, so Esc loads the main menu scene instead of
 * closing a panel.
 */
using Cinemachine;
using System.Collections.Generic;
using System.Resources;
using TMPro;
using UnityEngine.SceneManagement;
using Assert = UnityEngine.Assertions.Assert;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OptionsMenuController : MonoBehaviour
{
    [Header("Link this via Inspector only if this is the Main Menu")]
    [SerializeField] private MenuController mainMenuController;
    [SerializeField] private PauseMenu pauseMenuController;
    public SceneData mainMenuSceneData;
    /// <summary>
    /// Filled by RegisterSelectableOption from each option's Start. Nothing here removes entries,
    /// and an option that registered twice would appear twice.
    /// </summary>
    private List<ISelectableOption> selectableOptions = new();

    public AudioClip[] randomSFXClips;
    public Selectable selectableScreenModeOptions;
    public SelectableOptionResolution selectableWindowResolutionOptions;
    public SelectableOptionFullscreenResolution selectableFullscreenResolutionOptions;
    public Selectable selectableLanguageOptions;
    public UnityEngine.Events.UnityEvent OnFontTypeSelected;

    private void Start()
    {
        // At most one resolution picker is left active, matching the saved type. A type that is
        // neither Windowed nor Fullscreen would hide both.
        var type = Prefs.getScreenType();
        selectableWindowResolutionOptions.gameObject.SetActive(type == ScreenWindowType.Windowed);
        selectableFullscreenResolutionOptions.gameObject.SetActive(type == ScreenWindowType.Fullscreen);

        // Must run after the SetActive calls above, because RelinkNavigation reads activeSelf to
        // pick its target.
        RelinkNavigation();
    }
    public void OnOptionsMenuOpened()
    {
        if (mainMenuController != null)
        {
            mainMenuController.ClickOptions();
            PlayRandomSFX();
        }
    }

    public void OnClickOptionsEsc()
    {
        if (mainMenuController != null)
        {
            mainMenuController.ClickOptions_Esc();
            PlayRandomSFX();
        }
        else
        {
            // No main menu controller means this is the in-game instance, so leaving options goes
            // back to the main menu scene.
            SceneLoader.instance.LoadScene(mainMenuSceneData, 0, PersistentManager.defaultBlackoutColor, true);
        }

    }

    public void OnResumePlay() 
    {
        pauseMenuController.FadeOut();

    }

    public void PlayRandomSFX()
    {
        // The int overload of Random.Range excludes the upper bound, so with 4 clips the index is
        // 0 to 3. The array must hold at least one clip.
        AudioManager.PlaySFX(randomSFXClips[Random.Range(0, randomSFXClips.Length)], AudioManager.VOLUME_OPTION.OVERRIDE_BY_SETTINGS);
    }

    public void RegisterSelectableOption(ISelectableOption obj)
    {
        selectableOptions.Add(obj);
    }
    public void HideAllArrows() 
    {
        foreach (ISelectableOption option in selectableOptions)
        {
            option.ShowArrows(false);
        }
    }
    public void OnChangedScreenWindowType(ScreenWindowType type)
    {
        switch (type)
        {
            case ScreenWindowType.Windowed:
                Debug.Log("selected WINDOWED");
                selectableWindowResolutionOptions.gameObject.SetActive(true);
                selectableFullscreenResolutionOptions.gameObject.SetActive(false);
                break;
            case ScreenWindowType.Fullscreen:
                Debug.Log("selected FULLSCREEN");
                selectableWindowResolutionOptions.gameObject.SetActive(false);
                selectableFullscreenResolutionOptions.gameObject.SetActive(true);
                break;
        }
        // The visible picker just changed, so the up and down links must be pointed at it again.
        RelinkNavigation();
    }

    public void RelinkNavigation() 
    {
        // Selectable.navigation is a struct, so it is copied, edited and assigned back. Editing
        // the copy without assigning it would not reach the Selectable.
        var scrNav = selectableScreenModeOptions.navigation;
        // Down from screen mode and up from language both lead to the active picker. When the
        // windowed picker is inactive, the fullscreen one is used.
        scrNav.selectOnDown = selectableWindowResolutionOptions.gameObject.activeSelf ? selectableWindowResolutionOptions : selectableFullscreenResolutionOptions;
        selectableScreenModeOptions.navigation = scrNav;

        var languageNav = selectableLanguageOptions.navigation;
        languageNav.selectOnUp = selectableWindowResolutionOptions.gameObject.activeSelf ? selectableWindowResolutionOptions : selectableFullscreenResolutionOptions;
        selectableLanguageOptions.navigation = languageNav;
    }
}
