/*
 * Holds the serializable save records for individual components, scenes and the whole game, plus
 * the helpers that flatten a global-variable dictionary into strings and back. JsonSaveData is the
 * current save format: it stores global variables as key/value pairs and keeps per-scene state in
 * a list looked up by scene name. SaveData is the older format, which stores each variable as one
 * "key#value" string; GenerateNewSaveData copies it into a JsonSaveData. PermaSaveData converts to
 * JsonPermaSaveData the same way. Both formats restore a value as a bool if it reads "true" or
 * "false" in any case, as an int if it parses as one, and otherwise as a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SaveableSystem
{
    //Save and Load structure for components
    [Serializable]
    public class WaterPileActorSaveStruct
    {
        public bool componentEnabled;
        public int state; //state of the pile

        public bool wetStarted;
        public bool wetCompleted;
    }

    [Serializable]
    public class EasySpriteAnimationSaveStruct
    {
        public bool componentEnabled;
        public int currentIndex; // Current index of the animation
    }

    [Serializable]
    public class MoveEllipticallySaveStruct
    {
        public bool componentEnabled; // Checks if the MoveEllipticallyComponent is enabled
        public float time; // Total time of the ellipse being moved
    }

    [Serializable]
    public class BasicLifeControllerSaveStruct
    {
        /// <summary>
        /// A float, so life can be fractional, while the total is a whole count.
        /// </summary>
        public float current;       //Actual life
        public int total;           //N° of total available lifes

    }

    [Serializable]
    public class SandTileControllerSaveStruct
    {
        public string walkability;
        public bool isHole;
        public Direction startDirection;
        public Direction mainDirection;
    }

    
    [Serializable]
    public class ConditionSaveStruct
    {
        public string StrDialogueId;
        public int reproducedCount;
    }
    [Serializable]
    public class DialogueCollectionSaveStruct
    {
        public List<ConditionSaveStruct> conditions;
    }

    [Serializable]
    public class FallableSaveStruct
    {
        public bool isHoleAssigned;
        public float holeXPosition;
        public float holeYPosition;

        public int sortingLayer;
        public int sortingOrder;

        public bool orderByYEnabled;
        public bool tileMoveableEnabled;

        public TransformSaveStruct transformSaveData;
    }
    [Serializable]
    public class MagicMirrorControllerSaveStruct
    {
        /// <summary>
        /// One entry per area, pairing the area name with the two indices stored for it.
        /// </summary>
        [Serializable]
        public struct AreaDialogueStateStruct
        {
            public string areaName;
            public int groupIndex;
            public int identifierIndex;
        }

        public string assetName; //name of the asset, used to know if the asset is assigned
        public List<int> scrambledGenericIndices; //list of generic indices that are scrambled
        public int scrambledIndex; //index of the actual scrambled dialogue
        public List<AreaDialogueStateStruct> areaStates;
    }
    #region PERMA SAVES
    [Serializable]
    public class JsonPermaSaveData
    {
        /// <summary>
        /// Stored as key/value pairs built by JsonSaveData.DictionaryToStringPairArray, so values
        /// come back typed only as bool, int or string.
        /// </summary>
        public SaveableSystem.StringPair[] globalVars;

        public void SetGlobalVariables(Dictionary<string, object> dictionary)
        {
            globalVars = JsonSaveData.DictionaryToStringPairArray(dictionary);
        }
        public Dictionary<string, object> GetGlobalVariablesDict()
        {
            return JsonSaveData.StringPairArrayToDictionary(globalVars);
        }
    }

    [Serializable]
    public class PermaSaveData
    {
        public string[] globalVars;

        public void SetGlobalVariables(Dictionary<string, object> dictionary)
        {
            globalVars = SaveData.DictionaryToStringArray(dictionary);
        }
        public Dictionary<string, object> GetGlobalVariablesDict()
        {
            return SaveData.StringArrayToDictionary(globalVars);
        }

        /// <summary>
        /// Converts the "key#value" strings to key/value pairs by decoding them into a dictionary
        /// and encoding that again. Values are re-rendered along the way: "true" becomes a bool and
        /// comes back out as "True", and "007" becomes the int 7 and comes back out as "7".
        /// </summary>
        public JsonPermaSaveData GetNewPermaSaveData()
        {
            return new JsonPermaSaveData()
            {
                globalVars = JsonSaveData.DictionaryToStringPairArray(GetGlobalVariablesDict())
            };
        }
    }
    #endregion
    #region MODERN SAVES
    [Serializable]
    public class JsonSaveData
    {
        /// <summary>
        /// Written into every save made with this class; converted legacy saves get "demo
        /// conversion 1.0" instead, so the two can be told apart.
        /// </summary>
        public string version = "demo 1.0";

        public string sceneName;
        public float playerX;
        public float playerY;
        public float playerCurrentHealth;
        public int playerMaxHealth;
        public int playerLayer;
        public int checkpointIndex;
        public int checkpointPlayerLayer;

        //audio settings
        public float generalVolume = 1;
        public float bgmVolume = 1;
        public float sfxVolume = 1;
        public float voiceVolume = 1;

        public LANGUAGE locale;

        public StringPair[] globalVars;

        public List<MagicMirrorControllerSaveStruct> magicMirrorsStates;

        public List<SceneSaveData> scenesStates;

        
        /// <summary>
        /// Returns true and sets foundSceneState to the stored entry if a scene with that exact
        /// name was saved. Otherwise it returns false and sets foundSceneState to null.
        /// </summary>
        public bool GetSceneState(string sceneName, ref SceneSaveData foundSceneState)
        {
            int sceneSaveIndex = FindSceneSaveData(sceneName);
            if (sceneSaveIndex >= 0)
            {
                foundSceneState = scenesStates[sceneSaveIndex];
                return true;
            }
            else
            {
                foundSceneState = null;
                return false;
            }
        }

        /// <summary>
        /// Replaces the entry with the same sceneName in place, or appends a new one, so each name
        /// has at most one entry as long as every entry is added here. sceneSaveData must not be
        /// null, because its sceneName is read first.
        /// </summary>
        public void AddOrUpdateSceneState(SceneSaveData sceneSaveData)
        {
            int sceneSaveIndex = FindSceneSaveData(sceneSaveData.sceneName);
            if (sceneSaveIndex >= 0)
            {
                scenesStates[sceneSaveIndex] = sceneSaveData;
            }
            else
            {
                scenesStates.Add(sceneSaveData);
            }
        }

        /// <summary>
        /// Creates scenesStates when it is null, as it can be after deserializing a save that lacks
        /// it, so both callers can index or Add without a null check. The match is an ordinal,
        /// case-sensitive Equals, and sceneName must not be null. Returns -1 when nothing matches.
        /// </summary>
        private int FindSceneSaveData(string sceneName)
        {
            if (scenesStates == null)
            {
                scenesStates = new List<SceneSaveData>();
            }
            for (int i = 0; i < scenesStates.Count; i++)
            {
                if (sceneName.Equals(scenesStates[i].sceneName))
                {
                    return i;
                }
            }
            return -1;
        }

        public void SetGlobalVariables(Dictionary<string, object> dictionary)
        {
            globalVars = DictionaryToStringPairArray(dictionary);
        }
        public Dictionary<string, object> GetGlobalVariablesDict()
        {
            return StringPairArrayToDictionary(globalVars);
        }

        /// <summary>
        ///     Global function, avaible also for a permaSave, used to convert a Dictionary of string-value (from lua scripts) to an array
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        public static StringPair[] DictionaryToStringPairArray(Dictionary<string, object> dictionary)
        {
            // The keys are copied to an array so that slot i of the result lines up with keys[i].
            // Each value is turned into a string with ToString, so every value must be non-null;
            // for example {"coins": 3} becomes the pair ("coins", "3"). An empty dictionary gives
            // an empty array.
            StringPair[] array = new StringPair[dictionary.Count];
            string[] keys = dictionary.Keys.ToArray();
            for (int i = 0; i < dictionary.Count; i++)
            {
                array[i] = new StringPair(keys[i], dictionary[keys[i]].ToString());
            }

            return array;
        }

        public static Dictionary<string, object> StringPairArrayToDictionary(StringPair[] globalVars)
        {
            // A null array, such as a save written without variables, loads as an empty dictionary
            // rather than failing.
            if (globalVars == null)
            {
                return new Dictionary<string, object>();
            }
            Dictionary<string, object> dict = new Dictionary<string, object>();

            for (int i = 0; i < globalVars.Length; i++)
            {
                object value = stringToValue(globalVars[i].value);
                if (value == null)
                {
                    continue;
                }
                // Dictionary.Add throws if the same key appears twice in the array.
                dict.Add(globalVars[i].key, value);
            }
            return dict;
        }

        private static object stringToValue(string value)
        {
            // The comparison ignores case because bool.ToString writes "True" or "False". Values
            // that are neither true/false nor an int, such as "4.5" or "hello", come back as the
            // original string.
            if (value.ToLower().Equals("true") || value.ToLower().Equals("false"))
            {
                return value.ToLower().Equals("true");
            }
            if (int.TryParse(value, out int result)) //int type
            {
                return result;
            }
            return value;
        }
    }
    #endregion
    #region SAVES UP TO THE 1.0 VERSION
    [Serializable]
    public class SaveData
    {
        public string sceneName;
        public float playerX;
        public float playerY;
        public float playerCurrentHealth;
        public int playerMaxHealth;
        public int playerLayer;
        public int checkpointIndex;
        public int checkpointPlayerLayer;

        public LANGUAGE locale;

        //audio settings
        public float generalVolume = 1;
        public float bgmVolume = 1;
        public float sfxVolume = 1;
        public float voiceVolume = 1;

        public string[] globalVars;

        public List<MagicMirrorControllerSaveStruct> magicMirrorsStates;

        public List<SceneSaveData> scenesStates;

        /// <summary>
        /// Separates key from value in each legacy entry, e.g. "coins#3".
        /// </summary>
        private const string divider = "#";

        /// <summary>
        /// Copies the scalar fields one by one and rebuilds the variables through a dictionary, so
        /// they are re-typed on the way. The two lists are assigned by reference, so the new
        /// JsonSaveData and this SaveData share the same magicMirrorsStates and scenesStates
        /// instances.
        /// </summary>
        public JsonSaveData GenerateNewSaveData()
        {
            JsonSaveData r = new JsonSaveData()
            {
                version = "demo conversion 1.0",
                sceneName = sceneName,  
                playerX = playerX,
                playerY = playerY,
                playerCurrentHealth = playerCurrentHealth,
                playerMaxHealth = playerMaxHealth,
                playerLayer = playerLayer,
                checkpointIndex = checkpointIndex,
                checkpointPlayerLayer = checkpointPlayerLayer,

                generalVolume = generalVolume,
                bgmVolume = bgmVolume,
                sfxVolume = sfxVolume,
                voiceVolume = voiceVolume,

                locale = locale,
            };

            Dictionary<string, object> dict = GetGlobalVariablesDict();

            r.globalVars = JsonSaveData.DictionaryToStringPairArray(dict);

            r.magicMirrorsStates = magicMirrorsStates;

            r.scenesStates = scenesStates;

            return r;
        }
        #region DEPRECATED
        /// <summary>
        /// Works the same way as JsonSaveData.GetSceneState, but on the legacy scenesStates list.
        /// </summary>
        public bool GetSceneState(string sceneName, ref SceneSaveData foundSceneState)
        {
            int sceneSaveIndex = FindSceneSaveData(sceneName);
            if (sceneSaveIndex >= 0)
            {
                foundSceneState = scenesStates[sceneSaveIndex];
                return true;
            }
            else
            {
                foundSceneState = null;
                return false;
            }
        }

        public void AddOrUpdateSceneState(SceneSaveData sceneSaveData)
        {
            int sceneSaveIndex = FindSceneSaveData(sceneSaveData.sceneName);
            if (sceneSaveIndex >= 0)
            {
                scenesStates[sceneSaveIndex] = sceneSaveData;
            }
            else
            {
                scenesStates.Add(sceneSaveData);
            }
        }

        /// <summary>
        /// Creates the list when it is null, just as the JsonSaveData version does, and the scene
        /// name must not be null.
        /// </summary>
        private int FindSceneSaveData(string sceneName)
        {
            if (scenesStates == null)
            {
                scenesStates = new List<SceneSaveData>();
            }
            for (int i = 0; i < scenesStates.Count; i++)
            {
                if (sceneName.Equals(scenesStates[i].sceneName))
                {
                    return i;
                }
            }
            return -1;
        }

        public void SetGlobalVariables(Dictionary<string, object> dictionary)
        {
            globalVars = DictionaryToStringArray(dictionary);
        }
        public Dictionary<string, object> GetGlobalVariablesDict()
        {
            return StringArrayToDictionary(globalVars);
        }

        /// <summary>
        ///     Global function, avaible also for a permaSave, used to convert a Dictionary of string-value (from lua scripts) to an array
        /// </summary>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        public static string[] DictionaryToStringArray(Dictionary<string, object> dictionary)
        {
            // Joins each key and its value.ToString() with the divider; for example {"met": true}
            // gives "met#True". Values must be non-null.
            string[] array = new string[dictionary.Count];
            string[] keys = dictionary.Keys.ToArray();
            for (int i = 0; i < dictionary.Count; i++)
            {
                string var = keys[i];
                string value = dictionary[var].ToString();
                array[i] = var + divider + value;
            }

            return array;
        }

        public static Dictionary<string, object> StringArrayToDictionary(string[] globalVars)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            if (globalVars == null)
            {
                return new Dictionary<string, object>();
            }

            for (int i = 0; i < globalVars.Length; i++)
            {
                // getKeyVal splits on "#" and drops empty pieces; for "coins#3", element 0 is
                // "coins" and element 1 is "3". The split is run twice, once for each part.
                string code = getKeyVal(globalVars[i])[0];
                string value = getKeyVal(globalVars[i])[1];
                object convertedValue = stringToValue(value);
                if (convertedValue == null)
                {
                    continue;
                }
                dict.Add(code, convertedValue);
            }

            return dict;
        }

        public static string[] getKeyVal(string str)
        {
            var charSeparators = new string[] { divider };
            
            // Because empty entries are removed, "#a#b" yields ["a", "b"], and any further "#" in
            // the text produces extra elements beyond index 1.
            return str.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
        }

        private static object stringToValue(string value)
        {
            if (value.ToLower().Equals("true") || value.ToLower().Equals("false"))
            {
                return value.ToLower().Equals("true");
            }
            if (int.TryParse(value, out int result))
            {
                return result;
            }
            return value;
        }
        #endregion
    }
    #endregion

    [System.Serializable]
    public class SaveLoadComponentsSaveStruct
    {
        /// <summary>
        /// Together with name, identifies which scene object this record belongs to.
        /// </summary>
        public string uniqueId;
        public string name;
        /// <summary>
        /// Says whether transformData is meant to be applied on load.
        /// </summary>
        public bool saveTransform;
        /// <summary>
        /// Space and NonReorderable affect only how the record appears in the Unity inspector.
        /// </summary>
        [Space(10)]
        public TransformSaveStruct transformData;
        [Space(10)]
        [NonReorderable]
        public List<string> saveablesTypes;
        [Space(10)]
        [NonReorderable]
        public List<object> saveablesObjects;
        [Space(10)]
        [NonReorderable]
        public List<int> saveablesTypeCounts;
    }

    [System.Serializable]
    public class TransformSaveStruct
    {
        /// <summary>
        /// The three vectors are created up front so SetFromTransform can fill them without a null
        /// check.
        /// </summary>
        public SerializableVector3 position = new SerializableVector3();
        public SerializableVector3 rotation = new SerializableVector3();
        public SerializableVector3 localScale = new SerializableVector3();

        /// <summary>
        /// Captures world position, world Euler angles and local scale; LoadIntoTransform writes
        /// back exactly those three properties, so parenting and local position are not stored.
        /// </summary>
        public void SetFromTransform(Transform t)
        {
            position.SetFromVector3(t.position);
            rotation.SetFromVector3(t.eulerAngles);
            localScale.SetFromVector3(t.localScale);
        }

        public void LoadIntoTransform(Transform t)
        {
            // Position is set before rotation and scale; none of the three depends on the others
            // here.
            t.position = position.GetVector3();
            t.eulerAngles = rotation.GetVector3();
            t.localScale = localScale.GetVector3();
        }
    }

    [System.Serializable]
    public class SceneSaveData
    {
        public string sceneName;
        /// <summary>
        /// The components saved for one scene, looked up by sceneName through
        /// JsonSaveData.FindSceneSaveData.
        /// </summary>
        public List<SaveLoadComponentsSaveStruct> saveLoadComponentsSaveStructs;

    }

    [Serializable]
    public class WeightPuzzleDoorSaveStruct
    {
        public bool solved;
    }
}
