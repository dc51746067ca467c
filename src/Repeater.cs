/*
 * Timer that accumulates frame time in Tick and invokes action each time the counter reaches the
 * current entry of waits, then moves to the next entry and wraps around. When loop is false it
 * locks after the last wait fires and runs the callback. doOnActivation fires action on the first
 * unlocked tick after construction or OnEnable. Setup and Stop both leave it locked, and an empty
 * waits list also keeps it idle.
 */
using Pathfinding;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Repeater : TickUpdate
{
    public List<float> waits = new List<float>() { 1 };
    public UnityEvent action;
    public bool doOnActivation;
    public bool loop;
    public bool locked;
    private bool justActivated;
    private float counter;
    private int currentWaitId;
    private Action callback;

    public Repeater(): base() {
        loop = true;
        justActivated = true;
    }

    public float GetT() {
        return counter;
    }

    protected override void Tick() {
        if (locked)
            return;
        if (waits.Count == 0)
            return;

        counter += Time.deltaTime;


        // This early fire also restarts the counter, so the first regular wait is timed from this
        // tick.
        if (doOnActivation && justActivated && GetT() < waits[currentWaitId]) {
            counter = 0;
            action.Invoke();
        }
        justActivated = false;

        if (GetT() >= waits[currentWaitId]) {
            action.Invoke();

            // A true result means the last wait has just completed, so with loop off the repeater
            // locks itself and runs the callback.
            if (nextWait() && !loop) {
                locked = true;
                if (callback != null)
                    callback();
            }
        }
    }

    private void OnEnable()
    {
        justActivated = true;
    }

    private bool nextWait() {
        counter = 0;
        // Computed before advancing: with waits {1, 2}, moving from entry 0 returns false and from
        // entry 1 returns true and wraps to 0.
        bool ret = currentWaitId + 1 == waits.Count;
        currentWaitId = (currentWaitId + 1) % waits.Count;
        return ret;
    }

    public void Setup(UnityEvent action, bool loop, params float[] waits) {
        currentWaitId = 0;
        locked = true;
        // The counter is not reset here, so time already counted carries over into the first new
        // wait.
        this.waits = waits.ToList();
        this.action = action;
        this.loop = loop;
    }

    internal void SetCallback(Action callback)
    {
        this.callback = callback;
    }

    internal void Stop()
    {
        locked = true;
        waits.Clear();
    }

    internal static float[] GenerateWaits(float time, int repetitions)
    {
        // One wait per repetition, e.g. time 2 and repetitions 3 give {2, 2, 2}.
        return Enumerable.Repeat(time, repetitions).ToArray();
    }
}
