using System.Collections.Generic;
using System.Formats.Nrbf;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SaveableSystem;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps the state of the game being played and writes it to the save file, and keeps the perma
/// save (variables shared by every save). Files live in Application.persistentDataPath as JSON.
/// The state of each scene is captured in memory whenever a scene is left, and only reaches the
/// disk with Save.
/// </summary>
public class SaveSystem
{
    private const string SAVE_FILE_NAME = "save.json";
    private const string PERMA_SAVE_FILE_NAME = "permasave.json";

    /// <summary>
    /// Files of the saves up to the 1.0 version: SaveData and PermaSaveData in the binary
    /// serialization format, with variables written as "key#value". After conversion they are kept
    /// with OLD_FILE_SUFFIX added.
    /// </summary>
    private const string OLD_SAVE_FILE_NAME = "save.dat";
    private const string OLD_PERMA_SAVE_FILE_NAME = "permasave.dat";
    private const string OLD_FILE_SUFFIX = ".converted";

    private static SaveSystem _instance;
    /// <summary>
    /// Created on first use, so it is available even from PermaGlobals' own lazy getter.
    /// </summary>
    public static SaveSystem instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SaveSystem();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The game being played: what Save writes and what Load replaces.
    /// </summary>
    private JsonSaveData currentSaveData = new JsonSaveData();

    internal JsonSaveData CurrentSaveData
    {
        get { return currentSaveData; }
    }

    private static string SavePath
    {
        get { return Path.Combine(Application.persistentDataPath, SAVE_FILE_NAME); }
    }

    private static string PermaSavePath
    {
        get { return Path.Combine(Application.persistentDataPath, PERMA_SAVE_FILE_NAME); }
    }

    /// <summary>
    /// Converts the saves of the versions up to 1.0 into the JSON format and returns true when it
    /// did. An old file is set aside after its conversion, so it is converted only once; when a
    /// new-format file already exists, it is newer and is kept as it is. Throws if an old file
    /// can't be read.
    /// </summary>
    public static bool CheckAndUpdateOldSaveFiles()
    {
        bool wasSomethingDone = false;
        string dataPath = Application.persistentDataPath;

        string oldSavePath = Path.Combine(dataPath, OLD_SAVE_FILE_NAME);
        if (File.Exists(oldSavePath))
        {
            SaveData oldSave = ReadOldFile<SaveData>(oldSavePath);
            if (!File.Exists(SavePath))
            {
                WriteFile(SavePath, oldSave.GenerateNewSaveData());
                wasSomethingDone = true;
            }
            File.Move(oldSavePath, oldSavePath + OLD_FILE_SUFFIX, true);
        }

        string oldPermaSavePath = Path.Combine(dataPath, OLD_PERMA_SAVE_FILE_NAME);
        if (File.Exists(oldPermaSavePath))
        {
            PermaSaveData oldPermaSave = ReadOldFile<PermaSaveData>(oldPermaSavePath);
            if (!File.Exists(PermaSavePath))
            {
                WriteFile(PermaSavePath, oldPermaSave.GetNewPermaSaveData());
                wasSomethingDone = true;
                // Perma variables may already be in use; they are read again so that the next
                // perma save doesn't write over the converted ones.
                instance.LoadPermaSaveData();
            }
            File.Move(oldPermaSavePath, oldPermaSavePath + OLD_FILE_SUFFIX, true);
        }

        Logger.Log("Old save files check: " + (wasSomethingDone ? "converted" : "nothing to convert"));
        return wasSomethingDone;
    }

    /// <summary>
    /// Forgets the state of the game played so far. The save file is untouched until the next Save.
    /// </summary>
    public static void SetupNewGame()
    {
        instance.currentSaveData = new JsonSaveData();
    }

    /// <summary>
    /// Writes the game to the save file: the scene and the player, the checkpoint, the settings,
    /// the global variables, the mirrors and the state of every scene visited, this one included.
    /// </summary>
    public void Save()
    {
        UpdateCurrentSaveState();

        JsonSaveData data = currentSaveData;
        data.sceneName = SceneManager.GetActiveScene().name;

        PlayerMainController player = Globals.Player;
        Vector3 position = player.transform.position;
        data.playerX = position.x;
        data.playerY = position.y;
        data.playerCurrentHealth = player.life.current;
        data.playerMaxHealth = player.life.total;
        data.playerLayer = player.GetPlayerLayer();

        PersistentManager persistentManager = PersistentManager.instance;
        data.generalVolume = persistentManager.generalVolume;
        data.bgmVolume = persistentManager.bgmVolume;
        data.sfxVolume = persistentManager.sfxVolume;
        data.voiceVolume = persistentManager.voiceVolume;
        data.locale = persistentManager.locale;

        data.SetGlobalVariables(Globals.Variables.AsDictionary());
        data.magicMirrorsStates = Globals.MagicMirrorsStates;

        WriteFile(SavePath, data);
        Logger.Log("Saved in " + data.sceneName);
    }

    /// <summary>
    /// Reads the save file, restores the global variables, the mirrors and the player's health,
    /// and loads the saved scene (reloaded even if it is the current one), where the player is put
    /// back at the saved position and layer. Settings stay as the player last set them.
    /// </summary>
    public void Load()
    {
        if (!IsThereASave())
        {
            Debug.LogWarning("There is no save to load.");
            return;
        }

        JsonSaveData loaded = ReadFile<JsonSaveData>(SavePath);
        currentSaveData = loaded;

        Globals.Variables.FromDictionary(loaded.GetGlobalVariablesDict());
        Globals.MagicMirrorsStates = loaded.magicMirrorsStates ?? new List<MagicMirrorControllerSaveStruct>();

        // The player's life reads these when the scene starts.
        PersistentManager.instance.currentHealth = loaded.playerCurrentHealth;
        PersistentManager.instance.totalHealth = loaded.playerMaxHealth;

        Logger.Log("Loading save in " + loaded.sceneName);
        // No spawn point: the player is placed once the scene has awoken.
        SceneLoader.instance.SaveSystemLoadScene(loaded.sceneName, -1, Color.black, true, () =>
        {
            PlayerMainController player = Globals.Player;
            player.transform.position = new Vector3(loaded.playerX, loaded.playerY, player.transform.position.z);
            player.SetPlayerLayer(loaded.playerLayer);
        });
    }

    public bool IsThereASave()
    {
        return File.Exists(SavePath);
    }

    public bool IsTherePermaSave()
    {
        return File.Exists(PermaSavePath);
    }

    public void LoadPermaSaveData()
    {
        JsonPermaSaveData data = ReadFile<JsonPermaSaveData>(PermaSavePath);
        PermaGlobals.instance.FromDictionary(data.GetGlobalVariablesDict());
    }

    /// <summary>
    /// Writes only the perma variables; the save of the game being played is left as it is.
    /// </summary>
    public void SaveOnlyPermaSaveData()
    {
        JsonPermaSaveData data = new JsonPermaSaveData();
        data.SetGlobalVariables(PermaGlobals.instance.AsDictionary());
        WriteFile(PermaSavePath, data);
    }

    /// <summary>
    /// Records the checkpoint the player reached in the game being played; it is written with the
    /// next Save.
    /// </summary>
    public void SetCheckpoint(int index, int playerLayer)
    {
        currentSaveData.checkpointIndex = index;
        currentSaveData.checkpointPlayerLayer = playerLayer;
    }

    /// <summary>
    /// The spawn point of the last checkpoint reached, and the player goes back to the layer it had
    /// there. When that checkpoint is not in this scene (it was reached in another one), the first
    /// checkpoint of the scene is used, and without any, the first spawn point found.
    /// </summary>
    public SpawnPoint GetCurrentCheckpointSpawnPoint()
    {
        Globals.Player.SetPlayerLayer(currentSaveData.checkpointPlayerLayer);

        CheckpointArea[] checkpoints = SceneAwaker.instance.checkpoints;
        int index = currentSaveData.checkpointIndex;
        if (index >= 0 && index < checkpoints.Length && checkpoints[index] != null)
        {
            return checkpoints[index].spawnPoint;
        }
        foreach (CheckpointArea checkpoint in checkpoints)
        {
            if (checkpoint != null)
            {
                return checkpoint.spawnPoint;
            }
        }
        return Object.FindObjectOfType<SpawnPoint>();
    }

    /// <summary>
    /// Captures the state of the current scene's saveable objects into the game being played (not
    /// on disk). Nothing happens in a scene without a SceneAwaker, or before the scene got its own
    /// saved state back, which would otherwise be overwritten.
    /// </summary>
    public void UpdateCurrentSaveState()
    {
        SceneAwaker awaker = SceneAwaker.instance;
        if (awaker == null || !awaker.isAlreadyRestored)
        {
            return;
        }
        currentSaveData.AddOrUpdateSceneState(awaker.GenerateSceneSaveData());
    }

    private static void WriteFile(string path, object data)
    {
        File.WriteAllText(path, JsonConvert.SerializeObject(data, Formatting.Indented));
    }

    private static T ReadFile<T>(string path)
    {
        return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
    }

    /// <summary>
    /// Reads an old binary save as T: its records become JSON with the same field names. The
    /// saveable objects it holds come out as JSON objects, as they do from a JSON save.
    /// </summary>
    private static T ReadOldFile<T>(string path)
    {
        using (FileStream stream = File.OpenRead(path))
        {
            return RecordToJson(NrbfDecoder.Decode(stream)).ToObject<T>();
        }
    }

    /// <summary>
    /// An enum becomes its number and a List its items; arrays and other objects map one to one.
    /// </summary>
    private static JToken RecordToJson(object value)
    {
        switch (value)
        {
            case null:
                return JValue.CreateNull();
            case PrimitiveTypeRecord primitive:
                return new JValue(primitive.Value);
            case ClassRecord record:
                if (record.HasMember("value__"))
                {
                    return RecordToJson(record.GetRawValue("value__"));
                }
                if (record.HasMember("_items") && record.HasMember("_size"))
                {
                    JArray allItems = (JArray)RecordToJson(record.GetRawValue("_items"));
                    JArray items = new JArray();
                    for (int i = 0; i < record.GetInt32("_size"); i++)
                    {
                        items.Add(allItems[i]);
                    }
                    return items;
                }
                JObject obj = new JObject();
                foreach (string member in record.MemberNames)
                {
                    obj[member] = RecordToJson(record.GetRawValue(member));
                }
                return obj;
            case ArrayRecord array:
                // Every one-dimensional array record has GetArray(bool allowNulls), typed by its
                // element type.
                System.Array elements = (System.Array)array.GetType().GetMethod("GetArray", new[] { typeof(bool) }).Invoke(array, new object[] { true });
                JArray list = new JArray();
                foreach (object element in elements)
                {
                    list.Add(RecordToJson(element));
                }
                return list;
            default:
                return new JValue(value);
        }
    }
}
