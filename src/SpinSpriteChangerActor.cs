/*
 * On Act, swaps the target sprite to wetSprite for about alternativeSpriteTime seconds, then
 * restores the sprite saved before the swap; a new hit restarts the timer. justGotHit refuses
 * further hits until the coroutine's next frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpinSpriteChangerActor : DistanceActor
{
    [SerializeField]
    protected SpriteRenderer targetRenderer;
    
    [SerializeField]
    protected Sprite wetSprite;
    [SerializeField]
    protected float alternativeSpriteTime = 0.2f;


    // ---
    protected STATE state;
    protected bool justGotHit = false;
    protected IEnumerator changeSpriteCoroutine;
    protected Sprite previousSprite;

    public enum STATE
    {
        STANDARD,
        WET,
    }

    protected override void Init()
    {
        base.Init();

        if(targetRenderer == null)
        {
            // Falls back to the object's own SpriteRenderer when none is assigned.
            targetRenderer = GetComponent<SpriteRenderer>();
        }

        previousSprite = targetRenderer.sprite;
    }
    

    public override bool Act()
    {
        if(!justGotHit && wetSprite != null)
        {
            justGotHit = true;
            
            // The sprite is saved only in STANDARD, so a hit during WET keeps the original rather
            // than saving wetSprite.
            if (state == STATE.STANDARD)
            {
                previousSprite = targetRenderer.sprite;
            }


            if(changeSpriteCoroutine != null)
                StopCoroutine(changeSpriteCoroutine);
            changeSpriteCoroutine = ManageChangeSprite(alternativeSpriteTime);
            StartCoroutine(changeSpriteCoroutine);

            return true;
        }

        return false;
    }

    protected IEnumerator ManageChangeSprite(float time)
    {
        // State logic

        state = STATE.WET;
        targetRenderer.sprite = wetSprite;

        // Time logic
        yield return null; // To avoid a case where it is on cooldown as soon as hit
        justGotHit = false;
        // The frame already waited is subtracted: with 0.2 and a 0.016 frame, the wait is 0.184
        // seconds.
        yield return new WaitForSeconds(time-Time.deltaTime);

        state = STATE.STANDARD;
        targetRenderer.sprite = previousSprite;
    }
}
