/*
 * Drives an enemy through a repeating Rest, Charging, Shoot, Recover cycle. Tick starts the cycle
 * when the player is in the target area, but only from Rest; after that, each phase's coroutine or
 * landing callback calls SetPhase to move on. During the jump, MakeDamageable arms the damaging
 * collider for a short window around landing. Recovery is the only phase where
 * actionOnDistanceActor is not invincible, and a hit flagged through onHit adds a wet period with
 * a recoloured trail before it returns to Rest.
 */
using System.Collections;
using UnityEngine;

public class BulletBoyController : TickUpdate
{
    public enum Phase
    {
        Rest,
        Charging,
        Shoot,
        Recover
    }
    /// <summary>
    /// Only Tick leaves Rest; every other phase is reached through SetPhase calls made by the
    /// previous phase.
    /// </summary>
    public Phase currentPhase;

    [Header("Charging")]
    public float ChargingTime = 1;
    /// <summary>
    /// Seconds waited before the charging crossfade; ChargingTime is the length of the crossfade
    /// itself.
    /// </summary>
    public float ChargingDelay = .3f;

    [Header("Shoot")]
    public float ShootSpeed = 1;
    /// <summary>
    /// The damage window opens DamageabilityOffset seconds before the jump ends and stays open for
    /// DamageabilityDuration. With a 10 s jump, .3 and .4, it runs from 9.7 s to 10.1 s.
    /// </summary>
    public float DamageabilityOffset = .3f;
    public float DamageabilityDuration = .4f;
    [Tooltip("This happens cause if the player is at the top of the BulletBoyin it's Damageability frames, it 'appears' to be in the air and should not hit Lady")]
    public float PlayerInvicibleIfHigherThanUnits = .4f;

    [Header("Recover")]
    public float RecoverTime = 1;

    /// <summary>
    /// Extra seconds spent in recovery after a hit; the wet crossfade uses the first half.
    /// </summary>
    public float RecoverIfHitStopTime = 8;


    [Header("Ext. Components and Obj")]
    public SpriteRenderer renderer;
    public Collider2D collider;
    public ActionOnDistanceActor actionOnDistanceActor;
    

    
    [Header("Trail")]
    public ParticleSystem trail;
    public ParticleSystem.MinMaxGradient TrailColorWhenWet;
    public float TrailSpeedWhenWet;
    /// <summary>
    /// Filled in Start from the particle system so the trail can be restored after being wet.
    /// </summary>
    ParticleSystem.MinMaxGradient TrailColorWhenNotWet;
    private float TrailSpeedWhenNotWet;

    [Header("Sprites")]
    public Sprite[] idleSprites;
    public Sprite warningSprite;
    public Sprite[] chargingSprites;
    public Sprite flyingSprite;
    public Sprite landedSprite;
    public Sprite coolingSprite;
    public Sprite[] wetSprites;

    Jumper jumper;

    bool playerInRange;
    private DamageOnTrigger damageOnTrigger;
    private Collider2D targetAreaCollider;

    /// <summary>
    /// Set by onHit and read by DoRecover, which clears it once it has been handled.
    /// </summary>
    private bool gotHit;

    private SpriteCrossfader crossfader;
    private EasySpriteAnimation spriteAnimation;

    private void Start()
    {
        // The collider on this object is the player-detection area; the separate collider field
        // carries DamageOnTrigger.
        targetAreaCollider = GetComponent<Collider2D>();

        jumper = GetComponent<Jumper>();
        damageOnTrigger = collider.GetComponent<DamageOnTrigger>();
        actionOnDistanceActor.Invincible = true;
        // Starts solid and harmless.
        setCollider(true, false);

        TrailColorWhenNotWet = trail.colorOverLifetime.color;
        TrailSpeedWhenNotWet = trail.main.simulationSpeed;

        crossfader = GetComponentInChildren<SpriteCrossfader>();
        spriteAnimation = GetComponentInChildren<EasySpriteAnimation>();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Every entering collider overwrites the flag with its own player test. The IsTouching
        // check in Tick also catches a player who is already inside.
        playerInRange = other.isPlayer();
    }
    void OnTriggerExit2D(Collider2D other)
    {
        if(other.isPlayer())
            playerInRange = false;
    }
    protected override void Tick()
    {
        if (playerInRange || targetAreaCollider.IsTouching(Globals.PlayerCollider))
        {
            // Later phases ignore the player, so repeated ticks cannot restart a cycle that is
            // already running.
            if (currentPhase == Phase.Rest)
            {
                SetSprite(warningSprite);
                jumper.SmallJump();
                SetPhase(Phase.Charging);
            }
        }

        // Keeps the detection area aligned with the renderer's local position as the sprite moves.
        targetAreaCollider.offset = renderer.transform.localPosition.AsV2();
    }
    void SetSprite(Sprite newSprite)
    {
        SetSprites(new Sprite[] { newSprite });
    }

    private void SetSprites(Sprite[] newSprites)
    {
        // The array needs at least one sprite; the animation gets a new list built from it.
        renderer.sprite = newSprites[0];
        spriteAnimation.sprites = new System.Collections.Generic.List<Sprite>(newSprites);
    }

    void SetPhase(Phase phase)
    {
        currentPhase = phase;
        switch (currentPhase)
        {
            case Phase.Charging:
                StartCoroutine(DoCharge(ChargingTime, ChargingDelay));
                break;
            case Phase.Shoot:
                DoJumpieShoot(ShootSpeed, Globals.Player.transform.position);
                break;
            case Phase.Recover:
                StartCoroutine(DoRecover(RecoverTime));
                break;
            default:
                break;
        }
    }
    IEnumerator DoCharge(float duration, float chargeDelay)
    {
        yield return new WaitForSeconds(chargeDelay);

        // Disabled so the animation does not overwrite the crossfade sprites; DoRecover enables it
        // again.
        spriteAnimation.enabled = false;

        // Requires at least two charging sprites.
        crossfader.StartSprite = chargingSprites[0];
        crossfader.EndSprite = chargingSprites[1];
        yield return crossfader.DoCrossfade(duration);

        SetSprite(flyingSprite);

        SetPhase(Phase.Shoot);
    }



    void DoJumpieShoot(float speed, Vector3 finalPosition)
    {
        // A trigger that does no damage while in flight.
        setCollider(false, false);
        trail.Play();

        float duration = (10 / ShootSpeed);

        // The landing callback StartRecover and MakeDamageable share the same duration, so the
        // damage window is timed against the landing.
        jumper.Jump(finalPosition, duration, StartRecover, -180);
        StartCoroutine(MakeDamageable(duration));
    }
    IEnumerator MakeDamageable(float jumpTime)
    {
        yield return new WaitForSeconds(jumpTime - DamageabilityOffset);

        // Measured once, when the window opens. A player more than
        // PlayerInvicibleIfHigherThanUnits above the collider is not hit, but the collider stays a
        // trigger.
        bool playerIsTooHigh = (Globals.Player.transform.position.y - collider.transform.position.y) > PlayerInvicibleIfHigherThanUnits;
        setCollider(false, !playerIsTooHigh);

        yield return new WaitForSeconds(DamageabilityDuration);
        setCollider(true, false);
    }

    void StartRecover()
    {
        SetSprite(landedSprite);
        SetPhase(Phase.Recover);
    }


    IEnumerator DoRecover(float duration)
    {
        // Vulnerable only during Recover; it is made invincible again just before Rest.
        actionOnDistanceActor.Invincible = false;
        crossfader.StartSprite = landedSprite;
        crossfader.EndSprite = coolingSprite;
        // gotHit is passed as a lambda, so the crossfade reads its current value rather than the
        // value at this call.
        yield return crossfader.DoCrossfade(duration,false,() => gotHit);
        if (gotHit)
        {
            // Cleared so the next recovery does not start wet.
            gotHit = false;
            SetTrailColorAndSpeed(TrailColorWhenWet, TrailSpeedWhenWet);

            // With 8, the wet crossfade takes 4 s, the third wet sprite appears at 4.1 s, and the
            // whole wait is 8 s. wetSprites needs three entries.
            float wetTime = RecoverIfHitStopTime / 2;
            crossfader.ReplaceSprites(wetSprites[0], wetSprites[1]);
            crossfader.CrossfadeFromCurrentState(wetTime);
            Utils.ExecuteDelayed(() => SetSprite(wetSprites[2]), this, wetTime + 0.1f);
            yield return new WaitForSeconds(RecoverIfHitStopTime);
        }

        trail.Stop();
        SetTrailColorAndSpeed(TrailColorWhenNotWet, TrailSpeedWhenNotWet);

        spriteAnimation.enabled = true;
        SetSprites(idleSprites);
        jumper.SmallJump();
        actionOnDistanceActor.Invincible = true;
        SetPhase(Phase.Rest);
    }

    private void SetTrailColorAndSpeed(ParticleSystem.MinMaxGradient color, float speed)
    {
        // colorOverLifetime and main are Unity module structs; setting their properties writes
        // through to the particle system.
        var trailColor = trail.colorOverLifetime;
        trailColor.color = color;

        var trailSpeed = trail.main;
        trailSpeed.simulationSpeed = speed;
    }

    public void onHit()
    {
        gotHit = true;
    }
    void setCollider(bool isSolid, bool shouldHit)
    {
        collider.isTrigger = !isSolid;
        // DamageOnTrigger always stays a trigger; only shouldHit decides whether it damages.
        damageOnTrigger.isTrigger = true;
        damageOnTrigger.SetActive(shouldHit);

    }

}
