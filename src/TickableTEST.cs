/*
 * A manual test: inspector toggles flip the global TickUpdate.pause or stop a two-second logging
 * coroutine. Each toggle acts once and then resets itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TickableTEST : TickUpdateAndFixed
{
    public bool togglePause = false;
    public bool stopCoroutine = false;
    private IEnumerator coroutine;
    void Start()
    {
        coroutine = TestCoroutine();
        StartCoroutine(coroutine);
    }

    public IEnumerator TestCoroutine()
    {
        Debug.Log("Start Test " + Time.time);
        yield return new WaitForSeconds(2f);
        Debug.Log("End Test " + Time.time);
    }

    protected override void Update()
    {
        if (togglePause)
        {
            TickUpdate.pause = !TickUpdate.pause;
            togglePause = false;
        }

        if (stopCoroutine)
        {
            // Stopping through the stored enumerator halts that coroutine, so "End Test" is never
            // logged if it is stopped within two seconds.
            StopCoroutine(coroutine);
            stopCoroutine = false; 
        }

        base.Update();
    }

    protected override void FixedTick()
    {
        
    }

    protected override void Tick()
    {
       
    }
}
