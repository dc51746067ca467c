using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Soaks up water over totSecondsToWet while Act is called, stepping through spritesPerState; the
/// last sprite means wet and turns on movement.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class WaterPileActor : DistanceActor, ISaveable, Resettable
{
    public int state;
    public Sprite[] spritesPerState;
    public float totSecondsToWet = 1.0f;
    public float secondsToWet;

    private SpriteRenderer renderer;

    [SerializeField] private bool shouldRepeatEventsWhenSaveLoaded;
    [SerializeField] private bool shouldResetOnContinueGame;

    public UnityEvent onWetStart;
    public UnityEvent onWetComplete;
    public UnityEvent onReset;

    private bool wetStarted;
    private bool wetCompleted;

    override protected void Init()
    {
        base.Init();

        renderer = GetComponent<SpriteRenderer>();
        // The timer follows the state, which a save loaded before Init may already have set.
        secondsToWet = totSecondsToWet * (1 - (float)state / Mathf.Max(1, stateCount()));
    }

    private int stateCount()
    {
        if (spritesPerState == null) return 0;
        return spritesPerState.Length;
    }

    public bool isWet()
    {
        // With no sprites stateCount is 0, so any state >= -1 counts as wet and Act does nothing.
        return state >= stateCount() - 1;
    }    

    public override bool Act()
    {
        if (isWet() || !enabled) return false;

        if (!wetStarted)
        {
            wetStarted = true;
            onWetStart.Invoke();
        }

        secondsToWet -= Time.deltaTime;
        // State is the elapsed fraction scaled by the sprite count, e.g. 4 sprites and 0.6 of 1s
        // left gives (1-0.6)*4 = 1.6, truncated to state 1. It stops at the last index, which a long
        // frame or a short wet time would otherwise jump past.
        state = Mathf.Min((int)((1 - (secondsToWet/totSecondsToWet)) * stateCount()), stateCount() - 1);

        // With the cap above the state stays below stateCount, so the sprite index is in range.
        if (state < stateCount())
        {
            renderer.sprite = spritesPerState[state];
            // Wetting completes on the frame the state reaches the last index.
            if (state == stateCount() - 1)
            {
                ActivateMovable();
                wetCompleted = true;
                onWetComplete.Invoke();
                // Deactivate comes after the events so listeners run while the actor is still
                // active.
                Deactivate();
            }
        }

        return true;
    }

    private void ActivateMovable()
    {
        if (GetComponent<TileMovable>())
        {
            GetComponent<TileMovable>().enabled = true;
        }

        if (GetComponent<PixelMovable>())
        {
            GetComponent<PixelMovable>().enabled = true;
        }
    }

    public void LoadFromObject(object obj, string saveFileVersion)
    {
        var save = SaveLoadComponents.CastLoadedObjectTo<SaveableSystem.WaterPileActorSaveStruct>(obj);

        enabled = save.componentEnabled;
        state = save.state;
        // The timer follows the saved state, so the next Act carries on from it.
        secondsToWet = totSecondsToWet * (1 - (float)state / Mathf.Max(1, stateCount()));
        wetStarted = save.wetStarted;
        wetCompleted = save.wetCompleted;
        // Loading can happen before Init has cached the renderer.
        if (renderer == null) renderer = GetComponent<SpriteRenderer>();
        // The saved state must index spritesPerState, so the sprite array has to keep the length
        // it had when saved.
        renderer.sprite = spritesPerState[state];

        // A completed pile must become movable again after loading, because movable components are
        // only enabled here or in Act.
        if (wetCompleted)
        {
            ActivateMovable();
            if (shouldRepeatEventsWhenSaveLoaded)
            {
                onWetStart.Invoke();
                onWetComplete.Invoke();
            }
            Deactivate();
        }
    }

    public object GetSaveStructObject()
    {
        return new SaveableSystem.WaterPileActorSaveStruct()
        {
            componentEnabled = enabled,
            state = state,
            wetStarted = wetStarted,
            wetCompleted = wetCompleted
        };
    }

    public Type GetSaveStructType()
    {
        return typeof(SaveableSystem.WaterPileActorSaveStruct);
    }

    public MonoBehaviour GetComponentReference()
    {
        return this;
    }

    public Resettable.WHEN WhenShouldReset()
    {
        return Resettable.WHEN.ON_LOAD_FROM_CHECKPOINT;
    }

    public void Reset()
    {
        // Piles without this flag keep their wet state across checkpoint loads.
        if (!shouldResetOnContinueGame) return;

        enabled = true;
        state = 0;
        // The timer must be refilled too, or the next Act would compute a state past the last
        // sprite.
        secondsToWet = totSecondsToWet;
        wetStarted = false;
        wetCompleted = false;
        renderer.sprite = spritesPerState[state];
        Reactivate();
        onReset.Invoke();
    }
}
