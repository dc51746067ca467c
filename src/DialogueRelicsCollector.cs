using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Counts, per scene, the dialogues there are and the ones heard, for the relics: a relic is
/// complete when every dialogue of its scenes has been heard. Both are kept in PermaGlobals, so
/// they add up across every save, and the relic menu can read scenes that are not loaded. Which
/// dialogues were heard in the game being played is kept apart, in its global variables.
/// </summary>
public class DialogueRelicsCollector
{
    /// <summary>
    /// PermaGlobals keys, followed by the scene name: the NPC dialogue ids found in the scene, the
    /// number of magic mirror dialogues, and the ids heard there.
    /// </summary>
    private const string REGISTERED_DIALOGUES_KEY = "Relics Dialogues ";
    private const string MIRROR_TOTAL_KEY = "Relics Mirror Total ";
    private const string READ_DIALOGUES_KEY = "Relics Read ";
    /// <summary>
    /// Global variable holding the dialogue ids heard in the game being played.
    /// </summary>
    private const string READ_IN_THIS_SAVE_KEY = "Read Dialogues";
    private const string DELIMITER = "|";

    private static DialogueRelicsCollector _instance;
    /// <summary>
    /// Created on first use, since dialogue collections register from their Awake.
    /// </summary>
    public static DialogueRelicsCollector instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DialogueRelicsCollector();
            }
            return _instance;
        }
    }

    private Dictionary<string, DialogueRelicsCollectorData> scenesData = new Dictionary<string, DialogueRelicsCollectorData>();

    /// <summary>
    /// The scene's data, starting from the dialogue ids found there in earlier visits.
    /// </summary>
    private DialogueRelicsCollectorData GetSceneData(string sceneName)
    {
        DialogueRelicsCollectorData data;
        if (!scenesData.TryGetValue(sceneName, out data))
        {
            data = new DialogueRelicsCollectorData();
            foreach (string id in PermaGlobals.instance.GetStringAsList(REGISTERED_DIALOGUES_KEY + sceneName, DELIMITER))
            {
                data.registeredDialogueIds.Add(id);
            }
            scenesData.Add(sceneName, data);
        }
        return data;
    }

    /// <summary>
    /// Adds the collection's dialogues to the scene's total. Registering the same collection again
    /// changes nothing; the perma save is written only when new ids were found.
    /// </summary>
    public void Register(string sceneName, DialogueCollection collection)
    {
        DialogueRelicsCollectorData data = GetSceneData(sceneName);
        int totalBefore = data.GetTotal();
        data.Register(collection);
        if (data.GetTotal() != totalBefore)
        {
            PermaGlobals.instance.SetListAsString(REGISTERED_DIALOGUES_KEY + sceneName, data.registeredDialogueIds.ToList(), DELIMITER);
        }
    }

    /// <summary>
    /// Records the dialogue as heard in the scene, for every save. An NPC dialogue counts only if
    /// it is one of the scene's registered dialogues (those left out of the relics are not);
    /// magic mirror dialogues are counted by number only, so they always count.
    /// </summary>
    public void SetDialogueRead(string sceneName, string dialogueId, bool isMagicMirrorDialogue = true)
    {
        if (string.IsNullOrEmpty(dialogueId))
        {
            return;
        }
        if (!isMagicMirrorDialogue && !GetSceneData(sceneName).Contains(dialogueId))
        {
            return;
        }
        List<string> read = PermaGlobals.instance.GetStringAsList(READ_DIALOGUES_KEY + sceneName, DELIMITER);
        if (!read.Contains(dialogueId))
        {
            read.Add(dialogueId);
            PermaGlobals.instance.SetListAsString(READ_DIALOGUES_KEY + sceneName, read, DELIMITER);
        }
    }

    /// <summary>
    /// Records the dialogue as heard in the game being played only.
    /// </summary>
    public void SetDialogueReadForSingleSave(string dialogueId)
    {
        if (string.IsNullOrEmpty(dialogueId))
        {
            return;
        }
        Globals.Variables.AddToListAsString(READ_IN_THIS_SAVE_KEY, dialogueId, DELIMITER);
    }

    public bool IsDialogueReadInThisSave(string dialogueName)
    {
        return Globals.Variables.GetStringAsList(READ_IN_THIS_SAVE_KEY, DELIMITER).Contains(dialogueName);
    }

    /// <summary>
    /// Stores how many magic mirror dialogues the scene has.
    /// </summary>
    public void SaveTotal(string sceneName, int total)
    {
        if (PermaGlobals.instance.GetInt(MIRROR_TOTAL_KEY + sceneName, -1) != total)
        {
            PermaGlobals.instance.SetVarObject(MIRROR_TOTAL_KEY + sceneName, total);
        }
    }

    /// <summary>
    /// Dialogues heard (first) out of the dialogues there are (second) in all the scenes given.
    /// A scene never visited adds nothing to either.
    /// </summary>
    public Pair<int, int> GetProgressForScenes(string[] sceneNames)
    {
        int read = 0;
        int total = 0;
        foreach (string sceneName in sceneNames)
        {
            read += PermaGlobals.instance.GetStringAsList(READ_DIALOGUES_KEY + sceneName, DELIMITER).Count;
            total += GetSceneData(sceneName).GetTotal() + PermaGlobals.instance.GetInt(MIRROR_TOTAL_KEY + sceneName, 0);
        }
        return new Pair<int, int>(read, total);
    }

    /// <summary>
    /// The secret relic counts the volcano's scenes.
    /// </summary>
    public Pair<int, int> GetProgressForSecretRelic()
    {
        return GetProgressForScenes(RelicScenesLists.VolcanoGreaterArea);
    }
}
