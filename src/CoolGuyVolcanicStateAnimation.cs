/*
 * Tracks coroutines by reference object so they can be stopped together. AddCoroutine records each
 * coroutine along with the MonoBehaviour that started it, and StopAllObjectCoroutines stops each
 * one through that owner, then empties the list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class CoolGuyVolcanicStateAnimation : MonoBehaviour
{
    public GameObject referenceObject;

    /// <summary>
    /// Because this is static, all instances with the same referenceObject share one list, and
    /// stopping from any of them stops coroutines that all of them added.
    /// </summary>
    protected static Dictionary<GameObject, List<KeyValuePair<MonoBehaviour, UnityEngine.Coroutine>>> routinesPerObject =
        new Dictionary<GameObject, List<KeyValuePair<MonoBehaviour, UnityEngine.Coroutine>>>();

    [Header("Sprite Animation")]
    public bool spriteAnimationActive;
    public List<Sprite> spriteFrames;
    public float spriteFrequency;
    public bool spriteLoop;

    [Header("Ellipsis Animation")]
    public bool ellipsisAnimationActive;
    public float ellipsisSpeed;
    public Vector2 ellipsisSize;

    [Header("Movement Animation")]
    public bool moveActive;
    public Transform moveTo;
    public float moveTime;

    internal void AddCoroutine(MonoBehaviour mono, Coroutine coroutine)
    {
        routinesPerObject.AddToDictOfList(referenceObject, new KeyValuePair<MonoBehaviour, UnityEngine.Coroutine>(mono, coroutine));
    }

    internal void StopAllObjectCoroutines()
    {
        List<KeyValuePair<MonoBehaviour, UnityEngine.Coroutine>> routines;
        if (!routinesPerObject.TryGetValue(referenceObject, out routines)) return;
        foreach(var routine in routines)
        {
            routine.Key.StopCoroutine(routine.Value);
        }
        
        routines.Clear();
        routinesPerObject[referenceObject] = routines;
    }

    internal void RemoveListener()
    {
        referenceObject?.GetComponent<EasySpriteAnimation>()?.RemoveListener();
    }
}
