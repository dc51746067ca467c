/*
 * Loops a fire-breathing hazard through idle, charge and fire phases, and each coroutine starts
 * the next one when its wait ends. The charge phase picks left or right at random. The fire phase
 * uses that choice to show the matching sprite and to run that side's particle system and damage
 * trigger, which stay on for fireTime only.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class DoubledogController : MonoBehaviour
{

    [Header("Timings")]
    public float idleTime = 0.3f;
    public float chargeTime = 0.2f;
    public float fireTime = 1.5f;

    public ParticleSystem fireRight;
    public ParticleSystem fireLeft;

    [Header("Sprites")]
    public Sprite idleSprite = null;
    public Sprite chargeLeftSprite = null;
    public Sprite chargeRightSprite = null;

    public Sprite fireLeftSprite = null;
    public Sprite fireRightSprite = null;

    private SpriteRenderer spriteRenderer = null;
    private DamageOnTrigger damageTriggerLeft = null;
    private DamageOnTrigger damageTriggerRight = null;
    /// <summary>
    /// 0 means left and 1 means right. It is set in the charge phase and read in the fire phase.
    /// </summary>
    private int currentDirection;

    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        // Each damage trigger is taken from the same object as its particle system.
        damageTriggerLeft = fireLeft.GetComponent<DamageOnTrigger>();
        damageTriggerRight = fireRight.GetComponent<DamageOnTrigger>();
        StartCoroutine(StartIdlePhase());
    }

    IEnumerator StartIdlePhase()
    {
        spriteRenderer.sprite = idleSprite;
        yield return new WaitForSeconds(idleTime);
        StartCoroutine(StartChargePhase());
    }

    IEnumerator StartChargePhase()
    {
        // Integer Random.Range excludes 2, so this is 0 or 1 with equal odds.
        currentDirection = Random.Range(0, 2);

        spriteRenderer.sprite = currentDirection == 0 ? chargeLeftSprite : chargeRightSprite;
        yield return new WaitForSeconds(chargeTime);
        StartCoroutine(StartFirePhase());
    }

    IEnumerator StartFirePhase()
    {
        Sprite newSprite;
        ParticleSystem firePS;
        DamageOnTrigger damageTrigger;

        if (currentDirection == 0)
        {
            newSprite = fireLeftSprite;
            firePS = fireLeft;
            damageTrigger = damageTriggerLeft;
        }
        else
        {
            newSprite = fireRightSprite;
            firePS = fireRight;
            damageTrigger = damageTriggerRight;
        }

        spriteRenderer.sprite = newSprite;
        damageTrigger.SetActive(true);
        firePS.Play();
        yield return new WaitForSeconds(fireTime);

        // The trigger is switched off before idle starts again, so damage is dealt only while the
        // flames play.
        damageTrigger.SetActive(false);
        firePS.Stop();
        StartCoroutine(StartIdlePhase());
    }
}
