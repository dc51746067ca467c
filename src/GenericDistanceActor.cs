/*
 * Copies the inspector Type into ActionType at Awake and invokes Event on every Act.
 */
using UnityEngine;
using UnityEngine.Events;

public class GenericDistanceActor : DistanceActor
{
    public ActionType Type;
    public UnityEvent Event;


    private void Awake()
    {
        ActionType = this.Type;
    }

    public override bool Act()
    {
        Event.Invoke();
        return true;
    }
}
