/*
 * Shows the first-launch title screen and starts the game into the funeral scene. A PlayerPrefs
 * flag makes the screen appear only once: on later launches Start calls ClickStart without a fade.
 * While the screen is shown, a polling coroutine keeps a UI element selected, and the saved font
 * choice is applied.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InitialScreenController : MonoBehaviour
{
    public OptionsMenuController optionsController;

    public Selectable defaultOptionMenuSelectable;
    public AudioClip menuMainSFX;


    private EventSystem evt;
    private GameObject lastSelectedGameObject;



    public SceneData funeralSceneData;

    //Button References
    public Button startButton;

    public Image overlay;
    public Color overlayColor;
    bool isLoading;

    //Font System
    [SerializeField] private FontSwapper fontSwapper;
    public FontSwapper GetFontSwapper() { return fontSwapper; }

    // Start is called before the first frame update
    void Start()
    {
        if (PlayerPrefs.GetInt("KeyInitialScreenAtLeastOnce", 0) > 0)
        {
            ClickStart(false);
            return;
        } else
        {
            // On the first run the flag is set, so the next launch takes the branch above and
            // skips the rest of Start.
            PlayerPrefs.SetInt("KeyInitialScreenAtLeastOnce", 1);
        }

        evt = EventSystem.current;

        StartCoroutine(CheckSelection(new WaitForSeconds(0.1f)));

        PersistentManager.instance.selectedFontIndex = PlayerPrefs.GetInt("KeyFontType", 0);
        fontSwapper.ApplySelectedFontType();

        Globals.ChangeScreenOverlay(new Color(0, 0, 0, 0), 3, 1);
    }

    //Called by font buttons:
    public void ApplySelectedFontType()
    {
        fontSwapper.ApplySelectedFontType();
    }

    /// <summary>
    /// Polls every 0.1 seconds, reusing one WaitForSeconds. When nothing is selected, such as after
    /// a click on empty space, the selection is restored so that EventSystem navigation keeps
    /// working.
    /// </summary>
    IEnumerator CheckSelection(WaitForSeconds wfs)
    {
        while (true)
        {
            if (evt.currentSelectedGameObject == null)
            {
                ResetSelectionToDefault();
            }
            else
            {
                lastSelectedGameObject = evt.currentSelectedGameObject;
            }
            yield return wfs;
        }
    }

    /// <summary>
    /// Here any remembered selection counts as valid; only a null one falls back to the default
    /// selectable.
    /// </summary>
    bool IsLastSelectionFromActualState()
    {
        if (lastSelectedGameObject == null)
            return false;


        return (true);
    }



    void ResetSelectionToDefault()
    {
        if (IsLastSelectionFromActualState())
        {
            evt.SetSelectedGameObject(lastSelectedGameObject);
        }
        else
        {
            evt.SetSelectedGameObject(defaultOptionMenuSelectable.gameObject);
            
        }

        Debug.Log("Selected " + evt.currentSelectedGameObject.name);
    }

    public void ClickStart(bool doFadeOut = true)
    {
        // isLoading stops repeated clicks from starting a second loading coroutine.
        if (isLoading) { return; }
        Debug.Log("Click on START");
        StartCoroutine(NewGameCoroutine(doFadeOut));
        isLoading = true;
        Logger.Log("*** Clicked (Manually or Auto) Start On Initial Screen ***");
    }


    IEnumerator NewGameCoroutine(bool doFadeOut)
    {
        // The overlay blocks pointer input during the fade and the load.
        overlay.raycastTarget = true;

        if (doFadeOut == true)
        {
            Globals.ChangeScreenOverlay(overlayColor, 1, 0);
            yield return new WaitForSeconds(1);
        }

        SceneLoader.instance.LoadScene(funeralSceneData, 0, overlayColor);
    }


}
