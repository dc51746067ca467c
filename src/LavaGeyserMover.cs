/*
 * Runs an endless up, hold, down, wait cycle on the object's local Y from one coroutine started in
 * Start. Rising and falling both read moveCurve, scaled over the startY..endY span. While up,
 * stayUpCurve adds an offset scaled by stayUpSize on top of endY. Pause and Unpause set a flag
 * that each animation step waits on, which freezes the motion in place, but the final wait ignores
 * it. IsHighEnough lets other code compare the current height with HighEnoughY.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LavaGeyserMover : MonoBehaviour
{
    [Header("Going Up/Going Down")]
    public float startY;
    public float endY;
    public AnimationCurve moveCurve;
    public float moveTime;
    [Header("When Up")]
    public float stayUpSize;
    public AnimationCurve stayUpCurve;
    public float stayUpTime;
    public float HighEnoughY;
    [Header("Wait")]
    public float waitTime;

    public void Start(){
        StartCoroutine(DoMove());
    }

    bool isMoving;
    bool isPaused;

    /// <summary>
    /// Holds the calling step for as long as isPaused stays set.
    /// </summary>
    IEnumerator Continue(){
        while (isPaused){
            yield return null;
        }
    }

    public bool IsHighEnough(){
        return transform.localPosition.y > HighEnoughY;
    }

    IEnumerator DoMove()
    {
        while(true){
            float range = endY - startY;
            float timeElapsed = 0;
            while(timeElapsed < 1){
                // Example: startY 0, endY 4 and a curve value of 0.5 give Y 2.
                float rate = moveCurve.Evaluate(timeElapsed) * range + startY;
                transform.localPosition = transform.localPosition.SetY(rate);

                yield return Continue();

                // timeElapsed is normalized progress and reaches 1 after moveTime seconds. It only
                // grows after Continue returns, so paused frames add nothing.
                timeElapsed += Time.deltaTime / moveTime;
            }

            // The loop's last sample is taken just before progress reaches 1, so the position is
            // snapped to the exact top here.
            transform.localPosition = transform.localPosition.SetY(endY);

            timeElapsed = 0;
            while (timeElapsed < 1) {
                float rate = stayUpCurve.Evaluate(timeElapsed) * stayUpSize + endY;
                transform.localPosition = transform.localPosition.SetY(rate);

                yield return Continue();

                timeElapsed += Time.deltaTime / stayUpTime;
            }
            
            // Go down

            range = startY - endY;
            timeElapsed = 0;
            while (timeElapsed < 1)
            {
                // range is negative here, so the same curve carries the object from endY down to
                // startY.
                float rate = moveCurve.Evaluate(timeElapsed) * range + endY;
                transform.localPosition = transform.localPosition.SetY(rate);

                yield return Continue();

                timeElapsed += Time.deltaTime / moveTime;
            }
            transform.localPosition = transform.localPosition.SetY(startY);

            // This wait is real time and does not check isPaused.
            yield return new WaitForSeconds (waitTime);
        }
    }

    public void Pause(){
        isPaused = true;
    }

    public void Unpause(){
        isPaused = false;
    }
}
