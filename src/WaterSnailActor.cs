/*
 * Halts a snail while it is watered. The first Act fades it to wetColor, freezes its animation and
 * pauses its path. After dryTime seconds of unpaused time, it fades back to dryColor and moves
 * again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(SpriteRenderer))]
public class WaterSnailActor : DistanceActor
{
    public float dryTime = 2.0f;

    private SpriteRenderer renderer;

    public Color dryColor;
    public Color wetColor;

    private bool isWatered;
    private Animator animator;
    private FollowPath followPath;

    protected override void Init()
    {
        base.Init();
        renderer = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
        followPath = GetComponent<FollowPath>();
    }

    public override bool Act()
    {
        // Once watered, Act still returns true but does not restart the drying timer.
        if (!isWatered)
        {
            isWatered = true;
            StartCoroutine(LerpColor(dryColor, wetColor, 0.3f));
            animator.speed = 0;
            followPath.Pause();
            StartCoroutine(DryOut());
        }
        
        return true;
    }

    private IEnumerator LerpColor(Color a, Color b, float time)
    {
        renderer.color = a;
        for (float t = 0.0f; t < time; t += Time.deltaTime)
        {
            renderer.color = Color.Lerp(a, b, t / time);
            yield return null;
        }

        renderer.color = b;
    }

    private IEnumerator DryOut()
    {
        float t = 0;
        // The timer counts only while TickUpdate.pause is off, and it yields before counting. For
        // example, dryTime 2 at 60 frames a second lasts about 120 unpaused frames.
        while (t < dryTime)
        {
            yield return null; 
            t += TickUpdate.pause ? 0 : Time.deltaTime;
        }
        
        isWatered = false;
        StartCoroutine(LerpColor(wetColor, dryColor, 0.3f));
        animator.speed = 1;
        followPath.Resume();
    }
}
