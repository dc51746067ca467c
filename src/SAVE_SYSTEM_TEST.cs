/*
 * Holds the old and JSON forms of the regular and permanent save data as public fields, with no
 * logic.
 */
using UnityEngine;

public class SAVE_SYSTEM_TEST : MonoBehaviour
{
    public SaveableSystem.SaveData oldSaveData;
    public SaveableSystem.PermaSaveData oldPermaSaveData;
    public SaveableSystem.JsonSaveData newSaveData;
    public SaveableSystem.JsonPermaSaveData newPermaSaveData;
}
