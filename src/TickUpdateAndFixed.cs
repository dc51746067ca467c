using UnityEngine;

/// <summary>
/// Ticks on both loops: Tick every frame and FixedTick every physics step, both held by the
/// shared pause flag.
/// </summary>
public abstract class TickUpdateAndFixed : TickUpdate
{
    protected virtual void FixedUpdate()
    {
        if (!pause)
            FixedTick();
    }

    protected abstract void FixedTick();
}
