/*
 * A timed boss state that drives up to four body-part animations at once: for each configured part
 * it can load a sprite sequence into its EasySpriteAnimation, enable an elliptical motion, and
 * start move and rotate coroutines toward a target transform. One sprite animator is registered
 * with this state as frame listener, so OnFramePlayed overrides in subclasses react to its frames.
 * The listeners are removed again when the state ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class CoolGuyVolcanicState : TimeState, EasySpriteAnimationListener
{
    [Header("Animations")]
    public CoolGuyVolcanicStateAnimation bodyAnimation;
    public CoolGuyVolcanicStateAnimation faceAnimation;
    public CoolGuyVolcanicStateAnimation punchRXAnimation;
    public CoolGuyVolcanicStateAnimation punchLXAnimation;
    
    [Header("Animation Listener")]
    public CoolGuyVolcanicStateAnimation animationToListenForFrames;

    /// <summary>
    /// A HashSet, so a part assigned to two slots is driven once; unassigned slots leave a null
    /// entry that the loops skip.
    /// </summary>
    protected HashSet<CoolGuyVolcanicStateAnimation> animations = new();
    
    protected override void Awake()
    {
        base.Awake();
        animations.Add(bodyAnimation);
        animations.Add(faceAnimation);
        animations.Add(punchRXAnimation);
        animations.Add(punchLXAnimation);
    }

    internal void SetAnimation()
    {
        bool hasAListener = false;

        // The chosen listener animation takes priority; otherwise the first active sprite
        // animation met in the set becomes the listener, and HashSet order is not fixed.
        if (animationToListenForFrames && animationToListenForFrames.spriteAnimationActive)
        {
            var spriteAnimator = animationToListenForFrames.referenceObject.GetComponent<EasySpriteAnimation>();

            if (spriteAnimator)
            {
                spriteAnimator.SetListener(this);
                hasAListener = true;
            }
        }

        foreach (var animation in animations) 
        {
            if (animation) // it is set the body, face, punch... that are not used.
            {
                var obj = animation.referenceObject;
                var spriteAnimator = obj.GetComponent<EasySpriteAnimation>();

                if (animation.spriteAnimationActive && spriteAnimator)
                {
                    if (!hasAListener)
                    {
                        spriteAnimator.SetListener(this);
                        hasAListener = true;
                    }

                    spriteAnimator.sprites = animation.spriteFrames;
                    spriteAnimator.frequency = animation.spriteFrequency;
                    spriteAnimator.loop = animation.spriteLoop;
                    spriteAnimator.Reset();
                }

                MoveElliptically moveElliptically = obj.GetComponentInChildren<MoveElliptically>(true);
                // Elliptical motion is enabled only when requested and the component exists,
                // looked up including inactive children.
                bool ellipsisActive = animation.ellipsisAnimationActive && moveElliptically;
                if (ellipsisActive)
                {
                    moveElliptically.enabled = true;
                    moveElliptically.speed = animation.ellipsisSpeed;
                    moveElliptically.size = animation.ellipsisSize;
                }

                if (animation.moveActive)
                {
                    // Earlier coroutines of the part are stopped first, and the ellipse is
                    // switched off unless requested, so it does not keep running during the move.
                    animation.StopAllObjectCoroutines();
                    if(moveElliptically)
                        moveElliptically.enabled = ellipsisActive;
                        
                    animation.AddCoroutine(this, Anims.Move(this, obj.transform.position, animation.moveTo.position, animation.moveTime, false, null, obj));
                    animation.AddCoroutine(this, Anims.Rotate(this, obj.transform.rotation, animation.moveTo.rotation, animation.moveTime, false, null, obj));
                }
            }
        }
    }

    public override void StateEnd()
    {
        // Listeners are removed before base.StateEnd, which switches the FSM to the next state.
        RemoveAnimtionListeners();
        base.StateEnd();
    }

    protected void RemoveAnimtionListeners()
    {
        animationToListenForFrames?.RemoveListener();

        foreach (var animation in animations)
            animation?.RemoveListener();
    }

    public override void StateStart()
    {
        base.StateStart();
        SetAnimation();
    }
    
    public virtual void OnFramePlayed(int id)
    {
    }
    
    protected GameObject FadeIntoExistance(GameObject obj, Vector2 position, float maxAlpha, float time, float degrees)
    {
        return Anims.FadeIntoExistance(this, obj, position, maxAlpha, time, degrees);
    }
}
