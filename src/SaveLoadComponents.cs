using System.Collections.Generic;
using System;
using UnityEngine;

[ExecuteInEditMode]
public class SaveLoadComponents : MonoBehaviour
{
    public bool saveTransform;
    public List<SaveableSelection> saveablesSelection;
    
    /// <summary>
    /// Maps a full type name to the highest index seen so far, so several components of one type
    /// can be told apart.
    /// </summary>
    private Dictionary<string, int> saveablesTypeCount;
    private ISaveable[] actualSaveables;

#region unique_id
    [SerializeField] private string _uniqueId;
    public string uniqueId {
        get { return _uniqueId; }
    }
#endregion

    void Awake()
    {
        // During runtime.
        if (Application.isPlaying) {
            SceneAwaker.instance.RegisterSaveLoadComponents(this);

            // If this save load components was instanced after the save was already applied. Compensate by lazily restoring this GO's saved state
            // Notice that the very first time a saved scene loads it will not pass trough here. Because the SceneAwaker has not yet awakened.
            // This condition is only triggered when a new GO is introduced into the scene even though the SceneAwaker already awakened.
            // It's a hack to cover cases when an object is created after a save is already loaded… yet when a save is loaded, it restores all objects.
            // Meaning, that if a GO gets instanced after a save has been loaded…
            // the only way to restore it's saved data, is to find and call the RestoreGameObjectStateFromSave() from SceneAwaker.instance.
            if (SceneAwaker.instance.isAlreadyRestored) { SceneAwaker.instance.LateRestoreGameObjectStateFromCurrentSaveData(this, false); }
        }
    }

    void OnEnable()
    {
        UpdateActualSaveableSelections();
    }

    void OnDestroy()
    {
        // During runtime.
        if (Application.isPlaying && SceneAwaker.instance != null) { SceneAwaker.instance.UnregisterSaveLoadComponents(this); }
    }

    /// <summary>
    /// Rebuilds the selection list to match the current components and keeps each saveThis flag,
    /// matched by type name and per-type index. Selections for removed components are dropped.
    /// </summary>
    public void UpdateActualSaveableSelections() {
        if (saveablesSelection == null)
            saveablesSelection = new List<SaveableSelection>();

        List<SaveableSelection> tempSaveableSelection = new List<SaveableSelection>();
        actualSaveables = GetComponents<ISaveable>();

        saveablesTypeCount = new Dictionary<string, int> ();
        foreach (ISaveable iSaveable in actualSaveables){
            int actualTypeCount = 0;
            if (saveablesTypeCount.ContainsKey(iSaveable.GetType().FullName))
            {
                // The first component of a type gets index 0, and each later one of the same type
                // gets 1, 2, and so on.
                actualTypeCount = ++saveablesTypeCount[iSaveable.GetType().FullName];
            }
            else {
                saveablesTypeCount.Add(iSaveable.GetType().FullName, 0);
            }

            bool wasSaveableUsedBefore = false;
            string actualType = iSaveable.GetType().FullName;
            for (int i = 0; i < saveablesSelection.Count; i++)
            { 
                if (saveablesSelection[i].typeName.Equals(actualType) && saveablesSelection[i].typeCount == actualTypeCount)
                {
                    wasSaveableUsedBefore = true;
                    saveablesSelection[i].saveable = iSaveable;
                    saveablesSelection[i].typeCount = actualTypeCount;
                    tempSaveableSelection.Add(saveablesSelection[i]);
                    break;
                }
            }

            if (!wasSaveableUsedBefore) {
                SaveableSelection saveableSelection = new SaveableSelection();
                saveableSelection.saveable = iSaveable;
                saveableSelection.typeName = iSaveable.GetType().FullName;
                saveableSelection.typeCount = actualTypeCount;
                // Components never seen before start unselected.
                saveableSelection.saveThis = false;
                tempSaveableSelection.Add(saveableSelection);
            }
        }

        saveablesSelection = tempSaveableSelection;
    }

    public SaveableSystem.SaveLoadComponentsSaveStruct GenerateSaveStructObject() {
        // Refreshes the selection list first, so stale component references are never saved.
        UpdateActualSaveableSelections();
        SaveableSystem.SaveLoadComponentsSaveStruct saveStruct = new SaveableSystem.SaveLoadComponentsSaveStruct();
        saveStruct.uniqueId = _uniqueId;
        saveStruct.name = gameObject.name;
        saveStruct.saveablesObjects = new List<object>();
        saveStruct.saveablesTypes = new List<string>();
        saveStruct.saveablesTypeCounts = new List<int>();

        saveStruct.saveTransform = this.saveTransform;
        if (saveStruct.saveTransform)
        {
            saveStruct.transformData = new SaveableSystem.TransformSaveStruct();
            saveStruct.transformData.SetFromTransform(this.transform);
        }

        foreach (SaveableSelection saveableSelection in saveablesSelection)
        {
            if (saveableSelection.saveThis)
            {
                // The assembly-qualified name is stored so that Type.GetType can resolve it when
                // loading.
                saveStruct.saveablesTypes.Add(saveableSelection.saveable.GetType().AssemblyQualifiedName);
                saveStruct.saveablesTypeCounts.Add(saveableSelection.typeCount);
                saveStruct.saveablesObjects.Add(saveableSelection.saveable.GetSaveStructObject());
                var saveableAsMonoBehaviour = saveableSelection.saveable as MonoBehaviour;
                if (saveableAsMonoBehaviour != null) {
                    Logger.Log("Saving Saveable: "+ saveableAsMonoBehaviour.gameObject.name);
                }
            }
        }

        return saveStruct;
    }

    public void RestoreFromSaveStruct(SaveableSystem.SaveLoadComponentsSaveStruct saveStruct, string saveFileVersion) {
        UpdateActualSaveableSelections();

        // The transform is restored only if it was saved and this object still saves its
        // transform.
        if (saveStruct.saveTransform && saveTransform) {
            if (saveStruct.transformData == null)
            {
                Logger.Log("Tried to apply saved transform data but it is NULL. GameObject: " + gameObject.name + ". UniqueId: " + uniqueId);
            }
            else {
                saveStruct.transformData.LoadIntoTransform(this.transform);
            }
        }

        // This slense of finding the right SaveableSelection then using it makes sure the right components are passed the save data, even if updated positions. e.g. If a new saveable was added after a save. Or if the order of the components has changed.

        for (int i = 0; i < saveStruct.saveablesTypes.Count; i++)
        {
            // Returns null if the type no longer resolves, and then no selection matches.
            System.Type loadStructType = Type.GetType(saveStruct.saveablesTypes[i]);
            int loadStructTypeCount = saveStruct.saveablesTypeCounts[i];
            foreach (SaveableSelection saveableSelection in saveablesSelection) {
                if (loadStructType == saveableSelection.saveable.GetType() && loadStructTypeCount == saveableSelection.typeCount) {
                    // Saved data is ignored for a component that is no longer selected.
                    if (!saveableSelection.saveThis) break;
                    saveableSelection.saveable.LoadFromObject(saveStruct.saveablesObjects[i], saveFileVersion);
                    var saveableAsMonoBehaviour = saveableSelection.saveable as MonoBehaviour;
                    if (saveableAsMonoBehaviour != null)
                    {
                        Logger.Log("Loading Saveable: " + saveableAsMonoBehaviour.gameObject.name);
                    }
                    break; 
                }
            }
        }
    }

    /// <summary>
    /// A saved object still in memory is returned as is. One read back from a save file is a
    /// generic JSON object, and is converted into T.
    /// </summary>
    public static T CastLoadedObjectTo<T>(object obj)
    {
        if (obj is T loaded)
        {
            return loaded;
        }
        if (obj is Newtonsoft.Json.Linq.JToken token)
        {
            return token.ToObject<T>();
        }
        return Newtonsoft.Json.Linq.JToken.FromObject(obj).ToObject<T>();
    }
}

[System.Serializable]
public class SaveableSelection {
    public bool saveThis;
    public string typeName = "";
    public int typeCount;
    public ISaveable saveable;

}
