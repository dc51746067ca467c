/*
 * Runs the pause overlay. On Awake it turns off screen-overlay raycasts and starts a polling loop
 * that keeps some UI element selected for keyboard or gamepad input. It also subscribes the scene
 * UI to font changes from the options controller. FadeOut undoes this after the fade: it leaves
 * cutscene mode, re-enables overlay raycasts, unpauses TickUpdate and destroys the menu object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PauseMenu : MonoBehaviour
{
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private float fadeDuration;
    [SerializeField] private GameObject defaultGameObjectToSelect;
    [SerializeField] private OptionsMenuController optionsController;

    private bool initialized = false;
    private Anims.Colorable pausaCG;

    private EventSystem evt;

    private GameObject lastSelectedGameObject;

    private void Awake() 
    {
        Init();
    }

    private void Init()
    {
        // The initialized flag makes repeated Init calls do nothing, so the coroutine and listener
        // are added only once.
        if (initialized)
            return;

        pausaCG = new Anims.Colorable(canvasGroup);
        initialized = true;

        Globals.SetScreenOverlayRaycastTarget(false);

        evt = EventSystem.current;
        lastSelectedGameObject = defaultGameObjectToSelect;
        StartCoroutine(CheckSelection(new WaitForSeconds(0.1f)));

        optionsController.OnFontTypeSelected.AddListener(SceneUI.instance().ApplySelectedFontTypeOnSceneUIInstance);
    }

    /// <summary>
    /// Every 0.1 seconds, restores the remembered element if the EventSystem has lost its
    /// selection, otherwise remembers the current one. The same WaitForSeconds instance is reused
    /// on every pass.
    /// </summary>
    private System.Collections.IEnumerator CheckSelection(WaitForSeconds wfs) 
    {
        while (true) 
        {
            if (evt.currentSelectedGameObject == null)
            {
                evt.SetSelectedGameObject(lastSelectedGameObject);
            }
            else 
            {
                lastSelectedGameObject = evt.currentSelectedGameObject;
            }
            yield return wfs;
        }
    }

    private void OnDestroy()
    {
        // Removes the same method group added in Init. Delegates compare equal by target and
        // method, so this detaches that subscription.
        optionsController.OnFontTypeSelected.RemoveListener(SceneUI.instance().ApplySelectedFontTypeOnSceneUIInstance);
    }

    public void FadeIn()
    {
        Anims.ChangeAlpha(this, pausaCG, 0f, 1.0f, fadeDuration);
    }

    public void FadeOut()
    {
        Anims.ChangeAlpha(this, pausaCG, 1.0f, 0f, fadeDuration);

        // The cleanup is delayed by fadeDuration so the alpha fade completes before the object is
        // destroyed.
        Utils.ExecuteDelayed(() => {
            Globals.Player.SetCutsceneMode(false);
            Globals.SetScreenOverlayRaycastTarget(true);
            TickUpdate.pause = false;
            Destroy(gameObject);
        }, this, fadeDuration);
    }
}
