using UnityEngine;

/// <summary>
/// Ticks only on the physics step: FixedTick runs each FixedUpdate unless ticks are paused.
/// </summary>
public abstract class TickOnlyFixed : TickUpdate
{
    protected sealed override void Update()
    {
    }

    protected sealed override void Tick()
    {
    }

    protected virtual void FixedUpdate()
    {
        if (!pause)
            FixedTick();
    }

    protected abstract void FixedTick();
}
