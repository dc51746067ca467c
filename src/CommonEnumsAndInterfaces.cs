using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;
using UnityEngine.Video;

//------ENUMS--------------------

#region Directions
[System.Serializable]
public enum Direction
{
    /// <summary>
    /// SandTileControllerSaveStruct stores values of this type, so reordering changes what existing
    /// saves mean.
    /// </summary>
    Left, Right, Up, Down, None
    //0,    1,    2,   3,    4
}
#endregion
#region LANGUAGE
/// <summary>
/// Save records store a value of this type as locale. NOT_SET is fixed at -1 to keep it apart from
/// ITA at 0. Append new languages at the end so existing values keep their meaning.
/// </summary>
public enum LANGUAGE //to add new languages add them here
{
    NOT_SET = -1,
    ITA,
    ENG,
    PT_BR
}
#endregion

#region FallTrigger

public enum FallTrigger
{
    WhenCenterInHole,
    WhenCompletlyInHole,
}

#endregion
#region Expression
public enum Expression
{
    None, Angry, Angriest, Sad
}
#endregion
public enum AudioType
{
    Music, Voice, Sound
}
#region MoveFreedom
public enum MoveFreedom
{
    None,
    Parallel,
    Complete
}
#endregion

public enum GridMoveType
{
    Rogue,     //   - normal "move" type of movement
    Jumpie,    //   - "jump" type of movement
}

public enum ConditionType
{
    None,        //there is no condition to check
    ParamIsTrue, //the given condition is^ true to reproduce the assigned dialogue
    ParamIsFalse //the given condition is^ false to reproduce the assigned dialogue

}

public interface ILanguageUpdatable
{
    void OnLanguageChanged();
}

public interface AudioSettingsUpdater
{
    void UpdateFromAudioSettings();
}

public interface ISaveable
{
    void LoadFromObject(object obj, string saveFileVersion);
    object GetSaveStructObject();
    Type GetSaveStructType();
    MonoBehaviour GetComponentReference();
}

//Interface for fallable listeners
public interface IFallableListener
{
    void OnStartFalling();
    void OnFinishedFalling();
    void OnResetted();
}

#region ISelectableOption
public interface ISelectableOption
{
    void ShowArrows(bool show);
}
#endregion

public interface IVariableReferencer
{
    List<VariableReference> GetVariableReferences();
}

#region delegates
public delegate void OnLetterShowed(char c);
public delegate void OnDialogueEnd();
#endregion

#region GridElementModification
[System.Serializable]
public struct GridElementModification
{
    public GridElement element;
    public string newWalkability;
    public int forLine;
}
#endregion
#region ColliderInfo
[System.Serializable]
public struct ColliderInfo
{
    public List<Collider2D> colliders;
    public bool value;
    public bool revert;
}
#endregion
