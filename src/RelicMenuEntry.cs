/*
 * Sets up one relic tile from collected progress and forwards valid clicks to RelicMenu. In Start
 * it finds the RelicMenu, fetches a progress pair for its id, and writes the count and number
 * labels. It then decides completion, which also chooses among the locked, unlocked and
 * coming-soon visuals. OnClick opens the relic's scene only when the relic is complete and
 * available; otherwise it plays a buzz.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RelicMenuEntry : MonoBehaviour
{
    public enum RELIC_ID
    {
        RELIC_1,
        RELIC_SECRET,
        COMING_SOON,
    }

    [SerializeField] private RELIC_ID id;
    [SerializeField] private SceneData scene;

    [SerializeField] private TextMeshProUGUI percentageText;
    [SerializeField] private TextMeshProUGUI percentageTextShadow;

    [SerializeField] private TextMeshProUGUI numberTextShadow;
    [SerializeField] private TextMeshProUGUI numberText;

    [SerializeField] private GameObject lockedGameObject;
    [SerializeField] private GameObject comingSoonGameObject;
    [SerializeField] private GameObject unlockedGameObject;

    [SerializeField] private AudioClip buzzSound;

    RelicMenu controller;

    /// <summary>
    /// Serialized but overwritten in Start from progress or forceComplete.
    /// </summary>
    [SerializeField] private bool isComplete;
    [SerializeField] private bool forceComplete; // used for fake secret relic

    /// <summary>
    /// Null for ids with no progress source, such as COMING_SOON.
    /// </summary>
    Pair<int, int> progress;


    public SceneData GetSceneData() { return scene; }

    string GetNumberText()
    {
        switch (id)
        {
            case RELIC_ID.RELIC_1: return "01";
            case RELIC_ID.RELIC_SECRET: return "???";
            default: return "Unknown";
        }
    }

    bool IsComplete()
    {
        // With no progress data the relic counts as incomplete.
        if (progress == null)
        {
            return false;
        }

        // A zero total counts as incomplete rather than trivially done. For example, 5/5 is
        // complete, 3/5 is not, and 0/0 is not.
        if (progress.second == 0)
        {
            return false;
        }

        return progress.first >= progress.second;
    }

    bool IsAvailable()
    {
        switch (id)
        {
            case RELIC_ID.RELIC_1: return true;
            case RELIC_ID.RELIC_SECRET: return true;
        }
        return false;
    }

    string GetCompletionPercentageText()
    {
        if (progress == null)
        {
            return "??/??";
        }

        // Shows the raw pair as "first/second", for example "3/5", not a percentage.
        return "" + progress.first + "/" + progress.second;
    }

    Pair<int, int> GetProgress()
    {
        switch (id)
        {
            case RELIC_ID.RELIC_1:
                return DialogueRelicsCollector.instance.GetProgressForScenes(RelicScenesLists.DesertGreaterArea);
            case RELIC_ID.RELIC_SECRET:
                return DialogueRelicsCollector.instance.GetProgressForSecretRelic();
        }

        return null;
    }

    private void Start()
    {
        controller = FindObjectOfType<RelicMenu>();

        progress = GetProgress();
        var text = GetCompletionPercentageText();
        Debug.Log("Completion for " + id.ToString() + " = " + text);
        percentageTextShadow.text = text;
        percentageText.text = text;

        var numberStr = GetNumberText();
        numberTextShadow.text = numberStr;
        numberText.text = numberStr;

        // forceComplete makes the tile complete regardless of progress.
        isComplete = IsComplete() || forceComplete;

        // Setup visual appereance based on the state of this relic
        if (IsAvailable())
        {
            comingSoonGameObject.SetActive(false);
            unlockedGameObject.SetActive(isComplete);
            lockedGameObject.SetActive(!isComplete);
            // The count shadow is shown only while the relic is still locked.
            percentageTextShadow.gameObject.SetActive(!isComplete);
        }
        else
        {
            comingSoonGameObject.SetActive(true);
            unlockedGameObject.SetActive(false);
            lockedGameObject.SetActive(false);
            percentageTextShadow.gameObject.SetActive(false);
        }
    }

    public void OnClick()
    {
        // Ignores clicks once RelicMenu has started a scene transition.
        if (controller.isLoading)
            return;

        if (isComplete && IsAvailable())
        {
            controller.OnRelicClick(this);
        }
        else 
        {
            AudioManager.PlaySFX(buzzSound, AudioManager.VOLUME_OPTION.OVERRIDE_BY_SETTINGS);
        }
    }
}
