/*
 * Moves an object round a closed loop of waypoint objects at a set speed, with optional random
 * pauses. Tick alternates moving and paused spans on a single timer and steers toward the current
 * waypoint. A coroutine started in Awake checks at fixed intervals whether the object has arrived,
 * then advances the index and wraps to the first point after the last.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MoveThroughPath : TickUpdate
{
    public GameObject[] path;
    private Vector3[] pathOriginalWorldPositions;
    public bool stickToPathOriginalWorldPosition = true;
    public float speed = 1f;

    public bool usePauses = true;
    public bool pauseEasySpriteAnimation = true;
    public float pauseDurationMin = 0;
    public float pauseDurationMax = 2f;
    public float pauseIntervalMin = 3f;
    public float pauseIntervalMax = 6f;

    private float nextPauseOrStart = -1;
    private bool isPaused;

    private float timer;
    private int index;

    public float pathDistanceError = 0.1f;
    public float pathDistanceCheckInterval = 0.1f;
    private WaitForSeconds wfs;

    private EasySpriteAnimation easySpriteAnim;
    private LoopingSoundPlayer loopingPlayer;

    [Header("Sound")]
    public AudioClip soundWhileMoving = null;
    public AudioClip soundWhenStopMoving = null;

    override protected void Awake()
    {
        base.Awake();

        // Snapshots the waypoint positions once, so later movement of the path objects does not
        // shift the route.
        if (stickToPathOriginalWorldPosition)
        {
            pathOriginalWorldPositions = new Vector3[path.Length];
            for (int i = 0; i < path.Length; i++)
            {
                pathOriginalWorldPositions[i] = path[i].transform.position;
            }
        }

        easySpriteAnim = GetComponent<EasySpriteAnimation>();
        loopingPlayer = GetComponent<LoopingSoundPlayer>();

        wfs = new WaitForSeconds(pathDistanceCheckInterval);

        if (usePauses)
        {
            nextPauseOrStart = Random.Range(pauseIntervalMin, pauseIntervalMax);
        }

        StartCoroutine(CheckPathDitance());
    }

    override protected void Tick()
    {
        
        timer += Time.deltaTime;

        // nextPauseOrStart holds the length of the current span: the time until the next pause
        // while moving, or the pause length while paused. For example, an interval draw of 4.2
        // gives 4.2 s of moving, followed by a pause drawn from 0 to 2 s. An EasySpriteAnimation
        // is needed when pauseEasySpriteAnimation is set.
        if(usePauses && timer >= nextPauseOrStart)
        {
            timer = 0;
            isPaused = !isPaused;
            nextPauseOrStart = isPaused ? Random.Range(pauseDurationMin, pauseDurationMax) : Random.Range(pauseIntervalMin, pauseIntervalMax);

            if (pauseEasySpriteAnimation) easySpriteAnim.enabled = !isPaused;
        }

        if (isPaused)
        {
            loopingPlayer?.StopLoopedClip(soundWhenStopMoving);
            return;
        }
        loopingPlayer?.PlayLoopedClip(soundWhileMoving);

        // Heads straight for the current waypoint. The index moves on only when the check
        // coroutine finds the object within pathDistanceError.
        Vector3 dir = GetNextPosition() - transform.position;
        dir.Normalize();

        transform.localPosition += dir * speed * Time.deltaTime;
    }

    IEnumerator CheckPathDitance()
    {
        while (true)
        {
            if (IsCloseEnough())
            {
                // The modulo wraps the index back to 0 after the last waypoint.
                index = (index + 1) % path.Length;
            }
            yield return wfs;
        }
    }

    bool IsCloseEnough()
    {
        if (stickToPathOriginalWorldPosition)
            return Vector3.Distance(transform.position, pathOriginalWorldPositions[index]) <= pathDistanceError;

        return Vector3.Distance(transform.position, path[index].transform.position) <= pathDistanceError;
    }

    Vector3 GetNextPosition()
    {
        if (stickToPathOriginalWorldPosition)
            return pathOriginalWorldPositions[index];

        return path[index].transform.position;
    }

    void OnDrawGizmosSelected()
    {
        if (path == null || path.Length < 2) return;
        Gizmos.color = Color.red;
        // Red marks the first segment and the start point. The final line closes the loop,
        // matching the wrap in the check coroutine.
        DrawGizmo.Line(path[0].transform.position, path[1].transform.position, 0.1f);
        Gizmos.DrawWireSphere(path[0].transform.position, 0.2f);

        Gizmos.color = Color.white;
        for (int i = 1; i < path.Length - 1; i++)
        {
            DrawGizmo.Line(path[i].transform.position, path[i + 1].transform.position, 0.1f);
        }

        DrawGizmo.Line(path[path.Length - 1].transform.position, path[0].transform.position, 0.1f);
    }
}
