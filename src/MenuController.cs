/*
 * Drives the main menu. At start it converts old save files, builds wrapping up/down navigation
 * over the visible buttons, and applies the saved font. At runtime it slides between the main
 * button group and the options button group. STATE records which group is shown and decides which
 * selection is valid when the EventSystem loses its selection. Each scene-changing click sets
 * isLoading so that later clicks are ignored, then darkens the overlay before loading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MenuController : MonoBehaviour
{
    public OptionsMenuController optionsController;

    //Holds a canvas object that moves to a target position in a time/speed dependent way
    //that is checked on its own
    public MovableCanvasObject mainGroup;
    public MovableCanvasObject optionGroup;
    public Selectable defaultMainMenuSelectable;
    public Selectable defaultOptionMenuSelectable;
    
    public GameObject[] onlyMainMenuSelectableGameObjects;
    public AudioClip menuMainSFX;

    private EventSystem evt;
    /// <summary>
    /// Starts as MAIN_MENU, the enum's default value, which matches Start moving the options group
    /// off-screen.
    /// </summary>
    private STATE state;
    private GameObject lastSelectedGameObject;

    public enum STATE
    {
        MAIN_MENU,
        OPTION_MENU
    }

    public SceneData firstSceneData;
    public SceneData relicsMenuSceneData;
    public SceneData creditsSceneData;

    //Button References
    public Button newGameButton;
    public Button continueButton;
    public Button optionsButton;
    public Button relicsButton;
    public Button creditsButton;
    public Button quitButton;

    public Image overlay;

    public GameObject saveFileConversionErrorContainer;
    public GameObject saveFileConversionCompleteContainer;

    bool isLoading;

    //Font System
    [SerializeField] private FontSwapper fontSwapper;
    public FontSwapper GetFontSwapper() { return fontSwapper; }

    // Start is called before the first frame update
    void Start()
    {
        // Converting old save files may fail partway; a failure shows the error, a conversion
        // without one shows the completion.
        bool saveFileView_wasSomethingDone = false;
        bool saveFileView_updateFailed = false;
        try
        {
            saveFileView_wasSomethingDone = SaveSystem.CheckAndUpdateOldSaveFiles();
        }
        catch (System.Exception)
        {
            saveFileView_updateFailed = true;
        }
        if (saveFileView_wasSomethingDone || saveFileView_updateFailed)
        {
            if (saveFileView_updateFailed)
            {
                saveFileConversionErrorContainer.SetActive(true);
            } else
            {
                saveFileConversionCompleteContainer.SetActive(true);
            }
        }



        continueButton.interactable = SaveSystem.instance.IsThereASave();

        // The options group is hidden instantly so it is not seen sliding away when the menu
        // opens.
        optionGroup.DownTilOutside(true);
        evt = EventSystem.current;

        AudioManager.PlaySFX(menuMainSFX);

        StartCoroutine(CheckSelection(new WaitForSeconds(0.1f)));




        // Continue is left out of the navigation loop when there is no save, so up/down skips the
        // disabled button.
        if (SaveSystem.instance.IsThereASave())
        {
            continueButton.interactable = true;
            SetNavigation(newGameButton, continueButton, optionsButton, 
                relicsButton, creditsButton, quitButton);
        } else
        {
            continueButton.interactable = false;
            SetNavigation(newGameButton, 
                optionsButton, relicsButton, creditsButton, quitButton);
        }

        PersistentManager.instance.selectedFontIndex = PlayerPrefs.GetInt("KeyFontType", 0);
        fontSwapper.ApplySelectedFontType();
    }

    //Called by font buttons:
    public void ApplySelectedFontType()
    {
        fontSwapper.ApplySelectedFontType();
    }

    /// <summary>
    /// Links the buttons into a loop in the given order: each one goes down to the next and up to
    /// the previous, wrapping at both ends. With five buttons, the first goes up to the fifth and
    /// the fifth goes down to the first.
    /// </summary>
    void SetNavigation(params Button[] buttons)
    {
        int amount = buttons.Length;
        for (int i = 0; i < amount; i++)
        {
            // Navigation is a struct, so the copy is edited and then assigned back to the button.
            Navigation n = buttons[i].navigation;
            n.selectOnDown = i + 1 >= amount ? buttons[0] : buttons[i + 1];

            Utils.LogVars((i - 1), amount);
            n.selectOnUp = (i - 1) < 0 ? buttons[amount - 1] : buttons[i - 1];
            buttons[i].navigation = n;
        }
    }

    IEnumerator CheckSelection(WaitForSeconds wfs)
    {
        while(true)
        {
            if (evt.currentSelectedGameObject == null)
            {
                ResetSelectionToDefault();
            } else
            {
                lastSelectedGameObject = evt.currentSelectedGameObject;
            }
            yield return wfs;
        }
    }

    /// <summary>
    /// A remembered selection is valid only if it belongs to the shown group. In MAIN_MENU it must
    /// be in onlyMainMenuSelectableGameObjects; in OPTION_MENU it must not be. Example: right after
    /// ClickOptions the last selection is a main-menu button, so this returns false and the options
    /// default is selected.
    /// </summary>
    bool IsLastSelectionFromActualState()
    {
        if (lastSelectedGameObject == null)
            return false;

        bool isThereMatchingGameObject = false;

        //Either main state selected object or alterantive 
        for (int i = 0; i < onlyMainMenuSelectableGameObjects.Length; i++)
        {
            if (onlyMainMenuSelectableGameObjects[i] == lastSelectedGameObject)
            {
                isThereMatchingGameObject = true;
                break;
            }
        }

        switch (state)
        {
            case STATE.MAIN_MENU:
                return (isThereMatchingGameObject);
            
            case STATE.OPTION_MENU:
                return (!isThereMatchingGameObject);
        }

        // Reached only for a state outside the two cases above, where it behaves like MAIN_MENU.
        return isThereMatchingGameObject;
    }

    void ResetSelectionToDefault()
    {
        if (IsLastSelectionFromActualState())
        {
            evt.SetSelectedGameObject(lastSelectedGameObject);
        }
        else
        {
            switch (state)
            {
                case STATE.MAIN_MENU:
                    evt.SetSelectedGameObject(defaultMainMenuSelectable.gameObject);
                    break;
                case STATE.OPTION_MENU:
                    evt.SetSelectedGameObject(defaultOptionMenuSelectable.gameObject);
                    break;
            }
        }

        Debug.Log("Selected " + evt.currentSelectedGameObject.name);
    }

    public void ClickQuit()
    {
        Application.Quit();
    }

    public void ClickContinue()
    {
        if (isLoading) { return; }

        //Currently this button should be disabled if no save exists
        if (SaveSystem.instance.IsThereASave())
        {
            // isLoading is set only when a save exists. Load is passed as the callback of the
            // overlay change to black.
            isLoading = true;
            Globals.ChangeScreenOverlay(Color.black, 1, 0, () =>
            {
                SaveSystem.instance.Load();
            }); ;
        }
        Logger.Log("*** Continue ***");
    }

    public void ClickNewGame()
    {
        if (isLoading) { return; }
        StartCoroutine(NewGameCoroutine());
        isLoading = true;
        Logger.Log("*** New Game ***");
    }

    /// <summary>
    /// The music fades over 3 while the screen darkens. After 5 seconds the persistent, global and
    /// save state are reset for a new game, and the first scene is loaded.
    /// </summary>
    IEnumerator NewGameCoroutine()
    {
        AudioManager.PlaySFX(menuMainSFX);
        AudioManager.FadeBGM(3);
        overlay.raycastTarget = true;
        Globals.ChangeScreenOverlay(PersistentManager.defaultBlackoutColor, 1, 0);
        yield return new WaitForSeconds(5);
        PersistentManager.instance.SetupNewGame();
        Globals.SetupNewGame();
        SaveSystem.SetupNewGame();
        SceneLoader.instance.LoadScene(firstSceneData, 0, PersistentManager.defaultBlackoutColor);
    }

    public void ClickRelicsMenu()
    {
        if (isLoading) { return; }

        StartCoroutine(Enter(relicsMenuSceneData));
        isLoading = true;
    }

    public void ClickCredits()
    {
        if (isLoading) { return; }

        StartCoroutine(Enter(creditsSceneData));
        isLoading = true;
    }

    /// <summary>
    /// Shared by the relics and credits buttons. It waits 2 seconds after the darkening starts
    /// before loading.
    /// </summary>
    IEnumerator Enter(SceneData data)
    {
        AudioManager.PlaySFX(menuMainSFX);
        overlay.raycastTarget = true;
        Globals.ChangeScreenOverlay(PersistentManager.defaultBlackoutColor, 1, 0);
        yield return new WaitForSeconds(2);
        SceneLoader.instance.LoadScene(data, 0, PersistentManager.defaultBlackoutColor);
    }


    public void ClickOptions()
    {
        if (isLoading) { return; }

        // The state changes before ResetSelectionToDefault so that the selection check applies to
        // the options group.
        state = STATE.OPTION_MENU;
        mainGroup.DownTilOutside();
        optionGroup.UpTilOg();
        ResetSelectionToDefault();
    }

    /// <summary>
    /// Unlike the other click handlers, this one does not check isLoading.
    /// </summary>
    public void ClickOptions_Esc()
    {
        state = STATE.MAIN_MENU;
        optionGroup.DownTilOutside();
        mainGroup.UpTilOg();
        ResetSelectionToDefault();
    }

}
