#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.Rendering.Universal;
#endif
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public enum ActionType
{
    Spin,
    Click
}

public enum DamageType
{
    Blunt,
    Fire,
}
