/*
 * Runs the relic selection screen. It keeps a UI element selected through 0.1 second polling and
 * turns clicks from relic entries or the back button into one scene transition. TryEnterScene sets
 * isLoading, after which it and RelicMenuEntry.OnClick ignore further clicks. The transition plays
 * a sound and fades the music unless the target is the main menu. It then blacks out the screen,
 * waits two seconds and asks SceneLoader to load the target scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Cinemachine;
using UnityEngine.SceneManagement;

public class RelicMenu : MonoBehaviour
{
    public SceneData mainMenuScene;
    public AudioClip menuMainSFX;
    public Image overlay;
    public GameObject firstRelic;

    [SerializeField] private FontSwapper fontSwapper;

    private EventSystem evt;
    private GameObject lastSelectedGameObject;

    public bool isLoading { get; private set; }

    void Start()
    {
        fontSwapper.ApplySelectedFontType(null);
        evt = EventSystem.current;
        StartCoroutine(CheckSelection(new WaitForSeconds(0.1f)));
    }

    private IEnumerator CheckSelection(WaitForSeconds wfs)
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
    /// Before any selection has been seen, focus falls back to firstRelic.
    /// </summary>
    private void ResetSelectionToDefault()
    {
        if (lastSelectedGameObject == null)
        {
            evt.SetSelectedGameObject(firstRelic);
        }
        else
        {
            evt.SetSelectedGameObject(lastSelectedGameObject);
        }
    }

    public void OnRelicClick(RelicMenuEntry entry) 
    {
        TryEnterScene(entry.GetSceneData());
    }

    public void OnBackToMainClick() 
    {
        TryEnterScene(mainMenuScene);
    }

    private void TryEnterScene(SceneData scene)
    {
        // isLoading is set once and not cleared here, so only the first transition request is
        // acted on.
        if (isLoading)
            return;

        StartCoroutine(EnterRelic(scene));
        isLoading = true;
    }

    IEnumerator EnterRelic(SceneData sceneData)
    {
        AudioManager.PlaySFX(menuMainSFX, AudioManager.VOLUME_OPTION.OVERRIDE_BY_SETTINGS);
        if(sceneData != mainMenuScene)
        {
            AudioManager.FadeBGM(2f);
        }

        // The overlay now catches pointer clicks while the screen fades to black.
        overlay.raycastTarget = true;
        Globals.ChangeScreenOverlay(PersistentManager.defaultBlackoutColor, 1f, 0f);

        // Two seconds is also the music fade length used above, so the load starts once both fades
        // are done.
        yield return new WaitForSeconds(2f);
        SceneLoader.instance.LoadScene(sceneData, 0, PersistentManager.defaultBlackoutColor, true);
    }
}
