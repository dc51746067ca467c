/*
 * Holds one actor's dialogue data and animates its sprite as letters appear. init binds the
 * SpriteRenderer, flap alternates frameA and frameB while pausing any enabled EasySpriteAnimation,
 * and shut restores frameA and turns that animation back on. flap and shut do nothing to the
 * sprite until init has found a renderer.
 */
using System;
using UnityEngine;

[Serializable]
public class DialogueActorData
{
    public string nameLookup;
    public DialogueSoundData soundData;
    public GameObject gameObject;
    public Sprite mugshot;
    public Sprite frameA;
    public Sprite frameB;
    [HideInInspector]
    public SpriteRenderer renderer;
    [HideInInspector]
    public bool inited = false;

    /// <summary>
    /// Counts letters down to the next frame swap; at zero the next flap swaps at once.
    /// </summary>
    private int flapCounter;
    int flapEvery = 4;
    EasySpriteAnimation spriteAnimation;

    public void init(DialogueTrigger sender)
    {
        // The body runs only when no renderer is bound yet or the object's renderer has changed,
        // and a missing new renderer keeps the old one.
        SpriteRenderer newRenderer = gameObject?.GetComponent<SpriteRenderer>();
        if (renderer == null || renderer != newRenderer) {
            inited = true;
            renderer = newRenderer ?? renderer;
            spriteAnimation = gameObject?.GetComponent<EasySpriteAnimation>();
            if (renderer == null) {
                Debug.Log("DialogueTrigger of " + sender.gameObject.name +
                    " tried to access " + gameObject?.name + "'s SpriteRenderer");
                return;
            }

            // With no frameA assigned, the renderer's current sprite becomes the resting frame.
            if (frameA == null) {
                frameA = renderer.sprite;
            }

            if (spriteAnimation != null) {
                // A disabled animation is dropped so that shut does not switch on an animation
                // that was off.
                if (!spriteAnimation.enabled) {
                    spriteAnimation = null;
                }
            }
        }
    }

    public void flap()
    {
        if (renderer && frameB) {
            if (spriteAnimation) spriteAnimation.enabled = false;

            // With flapEvery 4 and the counter at 0, frames swap on letters 1, 5, 9 and so on.
            flapCounter--;
            if (flapCounter <= 0) {
                flapCounter = flapEvery;
                renderer.sprite = renderer.sprite == frameA ? frameB : frameA;
            }
        }
    }

    public void shut()
    {
        if (renderer) {
            flapCounter = 0;
            renderer.sprite = frameA;
        }

        if (spriteAnimation) spriteAnimation.enabled = true;
    }
}
