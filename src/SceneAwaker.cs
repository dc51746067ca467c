using System.Collections;
using System.Collections.Generic;
using SaveableSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// One per scene. Keeps the scene's checkpoints, resettable and saveable objects, and runs the
/// scene entry: the player goes to the target spawn point, the saved state comes back, the scene's
/// music and sounds start and the screen fades in from the blackout colour.
/// </summary>
public class SceneAwaker : MonoBehaviour
{
    /// <summary>
    /// Length of the checkpoints array; each CheckpointArea's index must be below it.
    /// </summary>
    public const int MAX_CHECKPOINTS = 64;

    private static SceneAwaker _instance;
    /// <summary>
    /// Found on first use, so objects can register from their own Awake even before this one's
    /// Awake has run. While a scene is being unloaded it still returns the destroyed awaker (which
    /// compares equal to null), so objects can unregister from their OnDestroy.
    /// </summary>
    public static SceneAwaker instance
    {
        get
        {
            if (_instance == null)
            {
                SceneAwaker found = FindObjectOfType<SceneAwaker>();
                if (found != null)
                {
                    _instance = found;
                }
            }
            return _instance;
        }
    }

    public SceneData sceneData;
    /// <summary>
    /// The scene's entrances, by the spawn point index a scene load asks for.
    /// </summary>
    public SpawnPoint[] spawnPoints;
    /// <summary>
    /// Seconds the screen takes to fade in from the blackout colour.
    /// </summary>
    public float fadeInTime = 1f;

    private static bool _cutsceneModeOnStart;
    /// <summary>
    /// Set by a cutscene that starts with the scene, so the player stays in cutscene mode when the
    /// scene entry ends. Static so it is still set if the scene loads again; it is used up by the
    /// next scene entry that ends.
    /// </summary>
    public bool cutsceneModeOnStart
    {
        get { return _cutsceneModeOnStart; }
        set { _cutsceneModeOnStart = value; }
    }

    [HideInInspector]
    public CheckpointArea[] checkpoints = new CheckpointArea[MAX_CHECKPOINTS];

    public List<Resettable> registeredResettableObjects = new List<Resettable>();
    public List<ResettableTrigger> registeredResettableTriggerObjects = new List<ResettableTrigger>();
    private List<SaveLoadComponents> registeredSaveLoadComponents = new List<SaveLoadComponents>();

    /// <summary>
    /// True once the scene's saved state has been applied; objects created later restore their own.
    /// </summary>
    public bool isAlreadyRestored { get; private set; }

    private Coroutine transition;

    private void Awake()
    {
        _instance = this;
        if (sceneData == null)
        {
            sceneData = PersistentManager.instance.targetSceneData;
        }
    }

    private void OnDestroy()
    {
        // _instance is left in place: objects destroyed after this one still unregister through
        // it, and the next scene's awaker is found on first use.
        StopAllCoroutines();
    }

    private void Start()
    {
        CollectResettables();
        TransitionRoutine();
    }

    /// <summary>
    /// Every object of the scene that can be reset, inactive ones included.
    /// </summary>
    private void CollectResettables()
    {
        foreach (GameObject root in gameObject.scene.GetRootGameObjects())
        {
            foreach (Resettable resettable in root.GetComponentsInChildren<Resettable>(true))
            {
                if (!registeredResettableObjects.Contains(resettable))
                {
                    registeredResettableObjects.Add(resettable);
                }
            }
            foreach (ResettableTrigger trigger in root.GetComponentsInChildren<ResettableTrigger>(true))
            {
                if (!registeredResettableTriggerObjects.Contains(trigger))
                {
                    registeredResettableTriggerObjects.Add(trigger);
                }
            }
        }
    }

    public void RegisterInstantiatedResettableObject(Resettable resettable)
    {
        if (!registeredResettableObjects.Contains(resettable))
        {
            registeredResettableObjects.Add(resettable);
        }
    }

    public void UnregisterInstantiatedResettableObject(Resettable resettable)
    {
        registeredResettableObjects.Remove(resettable);
    }

    public void RegisterSaveLoadComponents(SaveLoadComponents saveLoadComponents)
    {
        if (!registeredSaveLoadComponents.Contains(saveLoadComponents))
        {
            registeredSaveLoadComponents.Add(saveLoadComponents);
        }
    }

    public void UnregisterSaveLoadComponents(SaveLoadComponents saveLoadComponents)
    {
        registeredSaveLoadComponents.Remove(saveLoadComponents);
    }

    /// <summary>
    /// The current state of every saveable object of the scene.
    /// </summary>
    internal SceneSaveData GenerateSceneSaveData()
    {
        SceneSaveData sceneSaveData = new SceneSaveData();
        sceneSaveData.sceneName = SceneManager.GetActiveScene().name;
        sceneSaveData.saveLoadComponentsSaveStructs = new List<SaveLoadComponentsSaveStruct>();
        foreach (SaveLoadComponents saveLoadComponents in registeredSaveLoadComponents)
        {
            if (saveLoadComponents != null)
            {
                sceneSaveData.saveLoadComponentsSaveStructs.Add(saveLoadComponents.GenerateSaveStructObject());
            }
        }
        return sceneSaveData;
    }

    /// <summary>
    /// Restores one object created after the scene's state was applied. Nothing happens when the
    /// game being played has no state for it. logIfNotFound writes a line for such an object.
    /// </summary>
    public void LateRestoreGameObjectStateFromCurrentSaveData(SaveLoadComponents saveLoadComponents, bool logIfNotFound)
    {
        SceneSaveData sceneState = null;
        if (SaveSystem.instance.CurrentSaveData.GetSceneState(SceneManager.GetActiveScene().name, ref sceneState))
        {
            RestoreGameObjectState(saveLoadComponents, sceneState, SaveSystem.instance.CurrentSaveData.version, logIfNotFound);
        }
    }

    /// <summary>
    /// Matches the object with its saved entry by unique id.
    /// </summary>
    private void RestoreGameObjectState(SaveLoadComponents saveLoadComponents, SceneSaveData sceneState, string version, bool logIfNotFound)
    {
        if (sceneState.saveLoadComponentsSaveStructs != null)
        {
            foreach (SaveLoadComponentsSaveStruct saveStruct in sceneState.saveLoadComponentsSaveStructs)
            {
                if (saveStruct.uniqueId == saveLoadComponents.uniqueId)
                {
                    saveLoadComponents.RestoreFromSaveStruct(saveStruct, version);
                    return;
                }
            }
        }
        if (logIfNotFound)
        {
            Logger.Log("No saved state for " + saveLoadComponents.gameObject.name + ". UniqueId: " + saveLoadComponents.uniqueId);
        }
    }

    /// <summary>
    /// Applies the state this scene had when it was last left (or saved) to every saveable object.
    /// </summary>
    private void RestoreSceneState()
    {
        JsonSaveData saveData = SaveSystem.instance.CurrentSaveData;
        SceneSaveData sceneState = null;
        if (saveData.GetSceneState(SceneManager.GetActiveScene().name, ref sceneState))
        {
            // A copy, since restoring may create or destroy saveable objects.
            foreach (SaveLoadComponents saveLoadComponents in new List<SaveLoadComponents>(registeredSaveLoadComponents))
            {
                if (saveLoadComponents != null)
                {
                    RestoreGameObjectState(saveLoadComponents, sceneState, saveData.version, true);
                }
            }
        }
        isAlreadyRestored = true;
    }

    /// <summary>
    /// Starts the scene entry. Called by Start, and by SceneLoader when the scene asked for is
    /// this one and is not reloaded: then only the player is placed and the screen fades in again.
    /// </summary>
    public void TransitionRoutine()
    {
        if (transition != null)
        {
            StopCoroutine(transition);
        }
        transition = StartCoroutine(DoTransition());
    }

    private IEnumerator DoTransition()
    {
        PersistentManager persistentManager = PersistentManager.instance;
        // The first entry of this scene; a replay in place finds its state already applied.
        bool isNewScene = !isAlreadyRestored;
        PlayerMainController player = Globals.Player;

        // The screen fades in only after a load through SceneLoader; a scene the game starts in
        // keeps its overlay as it is.
        Image overlay = Globals.instance().ScreenOverlay;
        bool fadeIn = SceneLoader.isLoading && overlay != null;
        if (fadeIn)
        {
            overlay.color = persistentManager.lastBlackoutColor;
        }

        if (player != null)
        {
            player.SetCutsceneMode(true);
            int spawnPointIndex = persistentManager.targetSpawnPointIndex;
            if (spawnPoints != null && spawnPointIndex >= 0 && spawnPointIndex < spawnPoints.Length && spawnPoints[spawnPointIndex] != null)
            {
                SpawnPoint spawnPoint = spawnPoints[spawnPointIndex];
                player.transform.position = spawnPoint.transform.position;
                spawnPoint.SetPlayerFacingDirection();
            }
        }

        if (isNewScene)
        {
            RestoreSceneState();
            ApplySceneData(player);
        }

        // A load through the save system has no SceneData of its own; this scene's is recorded.
        if (persistentManager.targetSceneData == null && sceneData != null)
        {
            persistentManager.targetSceneData = sceneData;
        }

        SceneLoader.instance.SceneAwoke();

        if (fadeIn)
        {
            Color clear = persistentManager.lastBlackoutColor;
            clear.a = 0;
            bool faded = false;
            Globals.ChangeScreenOverlay(clear, fadeInTime, 0, () => faded = true);
            while (!faded)
            {
                yield return null;
            }
        }

        if (player != null)
        {
            player.SetCutsceneMode(cutsceneModeOnStart);
        }
        cutsceneModeOnStart = false;

        SceneLoader.OnSceneTransitionCompleted();
        persistentManager.ResetSceneChangeFlags();
        transition = null;
    }

    /// <summary>
    /// The scene's music and looping sounds, and the objects that come with the player.
    /// </summary>
    private void ApplySceneData(PlayerMainController player)
    {
        if (sceneData == null)
        {
            return;
        }

        if (sceneData.stopPreviousSceneLoopingSFXs)
        {
            AudioManager.StopCachedSFXs(sceneData.stopSFXFadeTime, false, true);
        }
        if (sceneData.initialLoopingSFXs != null)
        {
            foreach (SFXSupportData sfx in sceneData.initialLoopingSFXs)
            {
                AudioManager.PlayLoopingSFX(sfx.SFXData.id, sfx.SFXData.clip, sfx.volumeMultiplier * sfx.SFXData.maxVolume, sfx.fadeTime, sfx.volumeOption);
            }
        }

        BackgroundMusicData bgm = sceneData.areaBGMData;
        if (bgm)
        {
            AudioManager.PlayBGM(bgm, sceneData.bgmFadeTime, bgm.maxVolume, sceneData.fadeOutPreviousBGMCompletelyBeforeFadingIn, sceneData.loadingOptions);
        }

        if (player != null && sceneData.prefabsToSpawnOnPlayer != null)
        {
            foreach (GameObject prefab in sceneData.prefabsToSpawnOnPlayer)
            {
                Instantiate(prefab, player.transform.position, Quaternion.identity);
            }
        }
    }
}
