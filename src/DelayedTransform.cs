/*
 * Each SteppedUpdate appends the step length and the mother's position, then walks back from the
 * newest record, subtracting step lengths from delay until the total goes negative. It moves to
 * that record's position and drops all older records. Until the recorded time exceeds delay, the
 * follower does not move and nothing is trimmed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Follower that replays the mother's world position from about delay seconds ago, driven by an
/// external stepped clock.
/// </summary>
public class DelayedTransform : MonoBehaviour
{
    List<KeyValuePair<float, Vector3>> memory = new List<KeyValuePair<float, Vector3>>();
    public GameObject motherTransform;
    public float delay;
    /// <summary>
    /// Mirrors the record count after each step so it can be inspected.
    /// </summary>
    public int memoryCount;


    /// <summary>
    /// Example: delay 0.1 and steps of 0.04 give 0.06, then 0.02, then -0.02 at the third-newest
    /// record. The follower takes that record's position, and only it and the two newer ones are
    /// kept.
    /// </summary>
    public void SteppedUpdate(float deltaTime)
    {
        memory.Add(new KeyValuePair<float, Vector3>(deltaTime, motherTransform.transform.position));
        float timeInPast = delay;
        int i;

        for (i = memory.Count - 1; i >= 0; i--)
        {
            KeyValuePair<float, Vector3> keyValuePair = memory[i];
            timeInPast -= keyValuePair.Key;
            if (timeInPast < 0)
            {
                this.transform.position = keyValuePair.Value;
                break;
            }
        }

        if (timeInPast < 0)
        {
            memory = memory.GetRange(i, memory.Count - i);
        }

        memoryCount = memory.Count;
    }

}
