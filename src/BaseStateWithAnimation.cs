/*
 * A timed state that, on start, loads its frame list, frequency and loop flag into an
 * EasySpriteAnimation, registers itself as the frame listener and restarts it; OnFramePlayed is an
 * empty hook for subclasses.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using UnityEngine;
using UnityEngine.Serialization;

public class BaseStateWithAnimation : TimeState, EasySpriteAnimationListener
{
    [Header("Animation")]
    public EasySpriteAnimation spriteAnimator;
    public List<Sprite> frames;
    public float frequency;
    public bool loop= true;
    
    [Tooltip("If this is active, 'transitionDuration' is overriden")]
    public bool endStateOnAnimationEnd;

    protected SpriteRenderer spriteRenderer;

    internal void SetAnimation()
    {
        spriteAnimator.SetListener(this);
        spriteAnimator.sprites = frames;
        spriteAnimator.frequency = frequency;
        spriteAnimator.loop = loop;
        spriteAnimator.Reset();
    }
    
    public override void StateStart()
    {
        spriteRenderer= spriteAnimator.GetComponent<SpriteRenderer>();
        
        base.StateStart();
        SetAnimation();

        if (endStateOnAnimationEnd)
        {
            // The timer length becomes frequency times frame count, e.g. 0.1 and 8 frames give
            // 0.8; this runs after base.StateStart, so the timer reset there does not undo it.
            transitionDuration= spriteAnimator.frequency * spriteAnimator.sprites.Count;
        }
    }

    public virtual void OnFramePlayed(int id)
    {
    }
}
