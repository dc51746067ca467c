/*
 * Wraps a GameObject's sprite animation, Jumper, SpriteRenderer and transform so cutscenes can
 * walk, jump and flip it. MoveTo runs IE_MoveTo as a coroutine on the caller's MonoBehaviour, so
 * the walk stops if the caller's GameObject is deactivated or destroyed. Callers can also yield on
 * IE_MoveTo directly to wait for arrival.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Utility to control an object as an actor during a custscene.
/// </summary>
public class CutsceneActor
{
    EasySpriteAnimation spriteAnimation;
    Jumper jumper;

    public Transform transform;
    SpriteRenderer renderer;

    public CutsceneActor(GameObject gameObject)
    {
        // Any of these components may be absent and is then left null. The sprite-animation
        // setters and JumpTo check for that.
        this.spriteAnimation = gameObject.GetComponent<EasySpriteAnimation>();
        this.jumper = gameObject.GetComponent<Jumper>();
        this.renderer = gameObject.GetComponent<SpriteRenderer>();
        this.transform = gameObject.transform;
    }

    public void MoveTo(MonoBehaviour caller, Vector2 finalPosition, float unitsPerSecond = 5f, Action callback = null)
    {
        caller.StartCoroutine(IE_MoveTo(finalPosition, unitsPerSecond, callback));
    }

    public IEnumerator IE_MoveTo(Vector2 finalPosition, float unitsPerSecond = 5f, Action callback = null)
    {
        bool playerMoved = false;

        spriteAnimation.enabled = true;

        var player = Globals.Player;
        // Keeps the actor's own z, so only x and y change during the walk.
        Vector3 target = finalPosition.SetZ(transform.position.z);

        while (!transform.position.NearEnough(target))
        {
            transform.position =
                Vector3.MoveTowards(transform.position, target,
                unitsPerSecond * Time.deltaTime);

            // The first time the actor comes within 1.5 units of the player during this walk, the
            // player is stepped one unit up and turned to face down. playerMoved limits this to
            // once per call.
            if (Vector2.Distance(transform.position, player.transform.position) < 1.5f && !playerMoved)
            {
                playerMoved = true;
                new PlayerMoveController.ArtificialMoveBuilder()
                    .SetOffset(new Vector2(0, 1))
                    .SetFacing(new Vector2(0, -1))
                    .Move();
            }
            yield return null;
        }
        spriteAnimation.enabled = false;

        // The callback runs only after arrival, which is what lets callers chain the next step.
        if (callback != null)
        {
            callback();
        }
    }

    internal void SetEasySpritesAnimationFrequency(float frequency)
    {
        if (spriteAnimation)
        {
            spriteAnimation.frequency = frequency;
        }
    }

    internal void SetEasySpritesAnimationSprites(System.Collections.Generic.List<Sprite> saladinoSpritesOverride, bool? setLoop = null)
    {
        if (spriteAnimation)
        {
            spriteAnimation.sprites = saladinoSpritesOverride;
            spriteAnimation.ResetCurrentIndex();
            if(setLoop != null)
            {
                spriteAnimation.loop = setLoop.Value;
            }
        }
    }

    internal void JumpTo(Vector3 position, Action callback = null)
    {
        if(jumper == null)
        {
            // Without a Jumper the callback still runs at once, so a chain of steps continues
            // without the jump.
            if(callback != null)
                callback();
            return;
        }
        this.jumper.Jump(position, callback);
    }

    internal void Flip()
    {
        this.renderer.flipX = !renderer.flipX;
    }
}
