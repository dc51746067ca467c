/*
 * Moves a projectile each fixed tick, either homing on a target object or travelling along a
 * direction, and relies on a DamageOnTrigger component for hits. Shoot sets the target or
 * direction, the force and the remaining life. FixedTick spends life, works out a destination,
 * blends it with the last heading by inertia and moves the rigidbody toward it. On the first tick
 * after life runs out it schedules destruction. Start registers hit delegates: a player hit ends
 * the flight and fades the bullet, while a parry or any other hit makes it bounce back with drag
 * and spin. On checkpoint load the bullet is destroyed if shouldBeDestroyedOnGameOver is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Bullet : TickOnlyFixed, Resettable {
    
    private GameObject mTarget;
    private float mForce = 1f;
    /// <summary>
    /// Non-zero only for direction shots and bounces; FixedTick then moves relative to the bullet's
    /// own position and applies drag.
    /// </summary>
    protected Vector3 mDirection = Vector3.zero;
    /// <summary>
    /// Seconds of flight left; the bullet moves only while this is positive.
    /// </summary>
    protected float remainingLife;

    public GameObject shooter;
    public bool lookAtTarget;

    [Range(0f, 1f)]public float inertia;

    public bool splashOnHit;

    [Header("On Hit")]
    public float destructionDelay = 1f;

    [Header("Bounce")]
    public Vector3 dragDown = new Vector3(0f, 0.5f, 0f);
    public float dragExp = 5;
    public float bounceForce = 5;
    public float bounceLife = 2;
    public float bounceRotationSpeed = 180;
    protected bool isBouncing;

    /// <summary>
    /// Set on each flying tick so that the first tick without life schedules destruction exactly
    /// once.
    /// </summary>
    private bool wasLastFrameShooting;
    [Header("Correction: put this to TRUE and fix!")]
    public bool deltaTimeCorrection = false;
    protected Collider2D mTargetCollider;
    protected Collider2D mCollider;
    protected SpriteRenderer mRenderer;
    protected Rigidbody2D mRigidBody;
    protected TrailRenderer mTrail;
    protected DamageOnTrigger damageOnTrigger;

    protected bool stoppedBecauseSomethingHit;
    /// <summary>
    /// When false, Start registers none of this class's hit delegates.
    /// </summary>
    internal bool defaultBulletDamageBehaviour = true;

    /// <summary>
    /// Name of the global integer that is increased each time this bullet hits the player.
    /// </summary>
    private string increaseVarCount;

    /// <summary>
    /// Unit heading of the last step, used for inertia and as the look direction of shots without a
    /// target; zero until the first step.
    /// </summary>
    private Vector2 previousDirection = Vector2.zero;

    internal void setVisibile(bool visibile) {
        if(!mRenderer) {
            mRenderer = GetComponent<SpriteRenderer>();
        }

        mRenderer.enabled = visibile;
    }

    public bool parryable = true;

    [Header("Quick fix for bullets remaining alive during game over")]
    public bool shouldBeDestroyedOnGameOver = true;

    // Start is called before the first frame update
    private void Start() {
        // Registering here makes checkpoint loading call Reset on this bullet.
        SceneAwaker.instance.RegisterInstantiatedResettableObject(this);
        mRenderer = GetComponent<SpriteRenderer>();
        mCollider = GetComponent<Collider2D>();
        mRigidBody = GetComponent<Rigidbody2D>();
        mTrail = GetComponent<TrailRenderer>();
        damageOnTrigger = GetComponent<DamageOnTrigger>();
        damageOnTrigger.parryable = parryable;
        if (defaultBulletDamageBehaviour) {
            damageOnTrigger.onPlayerHitDelegate.Add(onPlayerHit);
            damageOnTrigger.onSomethingHitDelegate.Add(onSomethingHit);
            damageOnTrigger.shouldIgnoreCollisionDelegates.Add(shouldIgnore);
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        SceneAwaker.instance.UnregisterInstantiatedResettableObject(this);
    }

    internal void SetIncreaseVarCount(string increaseVarCount) {
        this.increaseVarCount = increaseVarCount;
    }

    public List<Collider2D> ignorableColliders = new List<Collider2D>();

    /// <summary>
    /// isHit true means the player took the hit, which zeroes life and fades the bullet; false
    /// makes it bounce back along the reported direction.
    /// </summary>
    private void onPlayerHit(bool isHit, Vector2 direction) {
        Debug.Log("onPlayerHit: " + isHit + ", " + direction);
        stoppedBecauseSomethingHit = true;
        this.mDirection = direction;
        if (isHit) {
            this.remainingLife = 0f;
            // Destruction is scheduled here, so the next tick must not schedule it again.
            wasLastFrameShooting = false;
            ScheduleDestruction();
            Globals.Variables.IncreaseInt(increaseVarCount);
        }
        else
            Bounce();

        // Runs for both outcomes, but only a miss changes the shooter.
        applyReactionToShooter(isHit);
    }

    internal void SetSortingLayer(int newBulletSortingLayer) {
        SpriteRenderer renderer = this.GetComponent<SpriteRenderer>();
        if (renderer) {
            renderer.sortingLayerID = newBulletSortingLayer;
        }
    }

    

    /// <summary>
    /// Any other hit bounces the bullet using the direction the trigger reported.
    /// </summary>
    private void onSomethingHit(Collider2D collider, Vector2 direction) {
        this.mDirection = direction;
        this.stoppedBecauseSomethingHit = true;
        Bounce();
    }


    protected override void FixedTick() {
        if (remainingLife > 0f) {
            damageOnTrigger.SetContinuousCheck(true);

            wasLastFrameShooting = true;
            this.remainingLife -= Time.fixedDeltaTime;
            // With a target, the destination is read again each tick, so the bullet homes. Without
            // one, it starts from the bullet's own position.
            Vector2 position = mTarget == null ? this.transform.position : mTarget.transform.position;
            
            if(mDirection != Vector3.zero) {
                // drag
                Vector3 drag = dragDown * Mathf.Lerp(1, dragExp, 1- remainingLife/bounceLife);
                position = this.transform.position + mDirection - drag;
            }

            if (mTargetCollider != null) {
                // Aims at the collider's offset rather than the target's pivot.
                position += mTargetCollider.offset;

            }

            if (mTarget != null && previousDirection != Vector2.zero) {
                float distToDif = Vector2.Distance(position, this.transform.position);
                // Inertia 0 heads straight at the destination. Inertia 1 keeps the last heading
                // over the same distance. Values between blend the two points.
                position = (this.transform.position.AsV2() + previousDirection * distToDif)* inertia + position*(1-inertia);
            }

            var pos_bef = this.transform.position;
            // With force 10 and fixedDeltaTime 0.02, a step covers 0.2 when correction is on and
            // 500 when it is off; MoveTowards never overshoots the destination.
            float actualForce = deltaTimeCorrection ? mForce * Time.fixedDeltaTime : mForce / Time.fixedDeltaTime;
            Vector2 result = Vector2.MoveTowards(this.transform.position, position, actualForce);
            mRigidBody.MovePosition(result);
            // Stored for the next tick's inertia and look direction.
            previousDirection = (result - (Vector2)pos_bef).normalized;

            if (lookAtTarget) {
                if (!isBouncing) {
                    // A direction-only shot has no target, so it looks along its own heading.
                    float angle = Utils.DegreesBetween(result, mTarget == null ? (Vector3)(result + previousDirection) : mTarget.transform.position, -180);
                    this.transform.eulerAngles = new Vector3(0, 0, angle);
                }
                else {
                    // While bouncing, the bullet spins at bounceRotationSpeed degrees per second
                    // instead of aiming.
                    this.transform.Rotate(new Vector3(0, 0, bounceRotationSpeed * Time.fixedDeltaTime));
                }
            }
        }
        else if (wasLastFrameShooting) {
            damageOnTrigger.SetContinuousCheck(false);
            previousDirection = Vector2.zero;
            wasLastFrameShooting = false;
    
            // Resetting the heading and flag first means a later Shoot starts with no inertia from
            // this flight.
            ScheduleDestruction(true);
        }
        else {
            damageOnTrigger.SetContinuousCheck(false);
        }
    }

    private bool shouldIgnore(Collider2D collision) {
        // Collisions are ignored while bouncing, after life ends, with objects tagged "Bullet" or
        // "Bullet Pass", and with any listed ignorable collider.
        if (isBouncing) {
            return true;
        }
        if (remainingLife <= 0)
            return true;
        if (collision.CompareTag("Bullet"))
            return true;
        if (collision.CompareTag("Bullet Pass"))
            return true;
        foreach (var otherCollider in ignorableColliders) {
            if (collision.Equals(otherCollider)) {
                return true;
            }
        }
        return false;
    }


    void applyReactionToShooter(bool playerWasHit) {
        // Only a miss calls SetMiss on the shooter's CrabSpriteController; a player hit leaves it
        // unchanged.
        CrabSpriteController crabSpriteController = shooter.GetComponent<CrabSpriteController>();
        if (crabSpriteController != null && !playerWasHit) {
            crabSpriteController.SetMiss();
        }
    }

    protected virtual void ScheduleDestruction(bool force = false) {
        // The collider is disabled first so no further hits register during the fade.
        this.mCollider.enabled = false;
        Anims.ChangeAlpha(this, mRenderer, 1, 0, 0.2f, destructionDelay, transformInactive: true, true);

        if (splashOnHit) {
            // The splash uses the first ParticleSystem found on this object or its children, if
            // there is one.
            GetComponentInChildren<ParticleSystem>()?.Play();
        }
    }

    /// <summary>
    /// Reverses along the stored hit direction with bounce force and life, then sets remainingLife
    /// again through Shoot.
    /// </summary>
    protected virtual void Bounce() {
        this.isBouncing = true;
        this.remainingLife = 0;
        this.GetComponent<Collider2D>().isTrigger = true;
        Shoot(-mDirection, bounceForce, bounceLife);
        this.mCollider.enabled = false;
    }

    internal void Shoot(Vector3 direction, float force, float life) {
        // Clearing the target makes FixedTick move along mDirection from the current position.
        this.mTarget = null;
        this.mDirection = direction;
        this.mForce = force;
        this.mTargetCollider = null;
        this.remainingLife = life;
    }

    internal void Shoot(GameObject target, Vector2 defaultDirection, float force, float life) {
        // A null target turns this into a direction shot along defaultDirection.
        if (target == null) {
            Shoot(defaultDirection, force, life);
            return;
        }
            
        // A zero direction skips the drag branch, so the bullet homes on the target.
        this.mDirection = Vector3.zero;
        this.mTarget = target;
        this.mForce = force;
        this.mTargetCollider = target.GetComponent<Collider2D>();
        this.remainingLife = life;
    }

    protected override void OnPauseChanged(bool value) {
        base.OnPauseChanged(value);
        if (mTrail == null)
            return;

        // While paused the trail never fades; when play resumes it fades over 0.3 seconds.
        mTrail.time = value ? float.PositiveInfinity : 0.3f;
    }

    public Resettable.WHEN WhenShouldReset() {
        return Resettable.WHEN.ON_LOAD_FROM_CHECKPOINT;
    }

    public void Reset() {
        // Runs on checkpoint load, as WhenShouldReset returns.
        if (shouldBeDestroyedOnGameOver) {
            Destroy(this.gameObject);
        }
    }
}
