using System;
using UnityEngine;

/// <summary>
/// Resets some objects when checkpoint loading (such as the sword and its stuff)
/// </summary>
public static class CheckpointResetHandler
{
    /// <summary>
    /// Resets some objects when checkpoint loading (such as the sword and its stuff)
    /// </summary>
    public static void ResetObjectsOnCheckpointLoad() {
        Utils.LogVars(SceneAwaker.instance.registeredResettableObjects.Count, SceneAwaker.instance.registeredResettableTriggerObjects.Count);

        // Plain objects reset before triggers; only those set for checkpoint loads are touched.
        foreach (var resettable in SceneAwaker.instance.registeredResettableObjects) {
            if (resettable.WhenShouldReset() == Resettable.WHEN.ON_LOAD_FROM_CHECKPOINT) {
                // A Reset that destroys its object must not remove it from the list during this
                // loop.
                resettable.Reset();
            }
        }

        foreach (var trigger in SceneAwaker.instance.registeredResettableTriggerObjects) {
            Debug.Log(((MonoBehaviour)trigger).gameObject.name);
            if (trigger.WhenShouldTriggerReset() == Resettable.WHEN.ON_LOAD_FROM_CHECKPOINT) {
                trigger.Reset();
            }
        }
    }
}
