/*
 * Invokes onHit only on the first Act; Invincible then makes every later Act return false until
 * other code clears it.
 */
using UnityEngine;
using UnityEngine.Events;

public class ActionOnDistanceActor : DistanceActor
{
    public UnityEvent onHit;
    internal bool Invincible = false;

    protected override void Init()
    {
        base.Init();
    }

    public override bool Act()
    {
        if (!Invincible)
        {
            Invincible = true;
            onHit.Invoke();
            return true;
        }
        return false;
    }
}
