using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the pausable update loop: Update runs Tick unless the shared pause flag is set. Every
/// live ticking object hears of pause changes through OnPauseChanged.
/// </summary>
public abstract class TickUpdate : MonoBehaviour
{
    private static readonly List<TickUpdate> tickables = new List<TickUpdate>();
    private static bool isPaused;

    /// <summary>
    /// The global gameplay pause. Setting a new value notifies every live ticking object.
    /// </summary>
    public static bool pause
    {
        get { return isPaused; }
        set
        {
            if (isPaused == value)
                return;
            isPaused = value;
            tickables.RemoveAll(t => !t);
            foreach (var t in tickables.ToArray())
            {
                if (t) t.OnPauseChanged(value);
            }
        }
    }

    /// <summary>
    /// Subclasses that declare Awake must call base, or they never hear of pause changes.
    /// </summary>
    protected virtual void Awake()
    {
        tickables.Add(this);
    }

    protected virtual void OnDestroy()
    {
        tickables.Remove(this);
    }

    protected virtual void Update()
    {
        if (!pause)
            Tick();
    }

    protected abstract void Tick();

    protected virtual void OnPauseChanged(bool paused)
    {
    }
}
