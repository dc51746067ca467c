/*
 * Starts the dialogue on this object's DialogueTrigger when the player enters its trigger area,
 * with UnityEvents before and after the start. Start registers afterCompletion as the dialogue's
 * end callback, so it fires when the dialogue finishes.
 */
using UnityEngine;

public class TriggerDialogueOnCollision : MonoBehaviour
{
    DialogueTrigger trigger;

    public UnityEngine.Events.UnityEvent beforeTriggered;
    public UnityEngine.Events.UnityEvent afterTriggered;
    public UnityEngine.Events.UnityEvent afterCompletion;

    // Start is called before the first frame update
    void Start()
    {
        // Needs a DialogueTrigger on the same object, and Start must run before any contact.
        trigger = GetComponent<DialogueTrigger>();
        trigger.SetOnDialogueEnd(afterCompletionAsDelegate);
    }

    void afterCompletionAsDelegate()
    {
    	afterCompletion?.Invoke();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Unity still sends trigger messages to a disabled component, so the enabled check is what
        // turns this off.
        if (enabled && SearingExtensions.isPlayer(collision)) {
            if (beforeTriggered != null) {
                beforeTriggered.Invoke();
            }
            trigger.TriggerDialogue();
			if (afterTriggered != null) {
				afterTriggered.Invoke();
			}
        }
    }

    /// <summary>
    /// Removes the whole object, so a UnityEvent can call it to make the dialogue one-off.
    /// </summary>
    public void Destroy()
    {
        Object.Destroy(gameObject);
    }
}
