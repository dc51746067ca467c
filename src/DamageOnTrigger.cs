/*
 * Deals damage when something touches this object, listening to trigger or collision callbacks
 * depending on isTrigger. Contacts pass through ignore delegates first. Player contacts go to
 * Globals.Player.life.Damage, the player-hit delegates, an optional variable increment and an
 * optional recoil jump; other colliders go to the something-hit delegates. While triggerMe is
 * false, the last contact is stored, so Update (with manageOnStay) or SetActive(true) can deliver
 * it later. The hit direction runs from the position two LateUpdates back to the current one.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageOnTrigger : MonoBehaviour, IVariableReferencer
{
    public float damage;
    public DamageType damageType;
    /// <summary>
    /// Each delegate list is invoked in insertion order, and every delegate in it is called.
    /// </summary>
    public List<PlayerHitDelegate> onPlayerHitDelegate = new List<PlayerHitDelegate>();
    public List<SomethingHitDelegate> onSomethingHitDelegate = new List<SomethingHitDelegate>();
    public List<ShouldIgnoreCollision> shouldIgnoreCollisionDelegates = new List<ShouldIgnoreCollision>();
    /// <summary>
    /// isTrigger selects which callback pair is honoured; triggerMe gates delivery; parryable is
    /// passed straight to the damage call.
    /// </summary>
    public bool isTrigger = true, triggerMe = true, parryable = true;
    [Header("Jump")]
    public Transform JumpRecoilTo;
    /// <summary>
    /// Each flag takes that axis from JumpRecoilTo; an unset axis keeps the player's current
    /// coordinate.
    /// </summary>
    public bool JumpRecoilToX, JumpRecoilToY;
    [Header("TO FIX")]
    public bool manageOnStay;

    [Header("Variable")]
    public string IncreaseVarCount;
    private Vector3 lastPosition, lastPosition2;
    private Collider2D thisCollider, maybeThisColliderWillEnter;
    /// <summary>
    /// hitHappened blocks the stay callbacks after the first delivered contact and is not reset
    /// here; continuousCheck enables those stay callbacks.
    /// </summary>
    bool hitHappened, continuousCheck;


    private bool maybeWillEnter()
    {
        return maybeThisColliderWillEnter != null;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (isTrigger)
        {
            OnTriggerOrCollisionEnter(collision);
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (!isTrigger)
        {
            OnTriggerOrCollisionEnter(collision.collider);
        }
    }

    /// <summary>
    /// Stay repeats the enter logic only while continuousCheck is on and nothing has been hit yet.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        if (isTrigger && continuousCheck && !hitHappened)
        {
            OnTriggerOrCollisionEnter(collision);
        }
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (!isTrigger && continuousCheck && !hitHappened)
        {
            OnTriggerOrCollisionEnter(collision.collider);
        }
    }

    internal void SetContinuousCheck(bool value)
    {
        continuousCheck = value;
    }

    #region on trigger enter

    /// <summary>
    /// While disabled, the collider is only remembered. An ignored collider returns before the
    /// stored one is cleared, so any pending contact stays pending.
    /// </summary>
    private void OnTriggerOrCollisionEnter(Collider2D collision)
    {
        if (!triggerMe)
        {
            maybeThisColliderWillEnter = collision;
            return;
        }

        if (ShouldIgnore(collision))
        {
            return;
        }
        maybeThisColliderWillEnter = null;

        // Vector3.normalized of a zero vector is zero, so a stationary damager yields a zero
        // direction.
        Vector2 direction = (transform.position - lastPosition2).normalized;
        bool toPlayer = collision.isPlayer();
        if (toPlayer)
        {
            // Damage returns whether the hit landed; the player-hit delegates receive that result
            // either way.
            bool hit = Globals.Player.life.Damage(damage, direction, parryable, true, damageType);
            OnPlayerHit(hit, direction);

            // Recoil needs a real hit, a target and a jumper. Example: target (5,2), player (1,0),
            // only JumpRecoilToX set, so the jump goes to (5,0).
            if (hit && JumpRecoilTo && Globals.Player.jumper)
            {
                Vector2 target = JumpRecoilTo.position;
                Vector2 fallback = Globals.Player.transform.position;
                target = new Vector2(JumpRecoilToX ? target.x : fallback.x,
                    JumpRecoilToY ? target.y : fallback.y);
                Globals.Player.jumper.Jump(target);
            }
        }
        else
        {
            OnSomethingHit(collision, direction);
        }

        hitHappened = true;
    }

    #endregion

    #region delagates

    public delegate bool ShouldIgnoreCollision(Collider2D collision);

    /// <summary>
    /// Any delegate returning true vetoes the contact; with an empty list nothing is ignored.
    /// </summary>
    private bool ShouldIgnore(Collider2D collider2D)
    {
        foreach (ShouldIgnoreCollision ignoreCollision in shouldIgnoreCollisionDelegates)
        {
            if (ignoreCollision(collider2D))
            {
                return true;
            }
        }

        return false;
    }

    public delegate void PlayerHitDelegate(bool isHit, Vector2 direction);
    private void OnPlayerHit(bool hit, Vector2 direction)
    {
        foreach (PlayerHitDelegate playerHitDelegate in onPlayerHitDelegate)
        {
            playerHitDelegate(hit, direction);
        }

        if (!Utils.IsEmpty(IncreaseVarCount))
        {
            Globals.Variables.IncreaseInt(IncreaseVarCount);
        }
    }

    public delegate void SomethingHitDelegate(Collider2D collision, Vector2 direction);
    private void OnSomethingHit(Collider2D collider2D, Vector2 direction)
    {
        foreach (SomethingHitDelegate somethingHitDelegate in onSomethingHitDelegate)
        {
            somethingHitDelegate(collider2D, direction);
        }
    }
    #endregion


    /// <summary>
    /// Enabling checks for an overlap that already exists, because enter callbacks do not fire
    /// again for it. The overlap is routed through OnTriggerEnter2D, so it only counts when
    /// isTrigger is set.
    /// </summary>
    public void SetActive(bool value)
    {
        triggerMe = value;
        if (value)
        {
            Collider2D attachedCollider = GetComponent<Collider2D>();
            Collider2D playerCollider = Globals.PlayerCollider;
            if (playerCollider.IsTouching(attachedCollider))
            {
                this.OnTriggerEnter2D(playerCollider);
            }
        }
    }

    #region MONO
    private void Start()
    {
        thisCollider = GetComponent<Collider2D>();
        // A hit before two LateUpdates have run measures from here, so it gives a zero vector.
        lastPosition = lastPosition2 = transform.position;
    }

    /// <summary>
    /// Shifts the history so lastPosition2 always holds the position from one LateUpdate earlier
    /// than lastPosition.
    /// </summary>
    private void LateUpdate()
    {
        lastPosition2 = lastPosition;
        lastPosition = transform.position;
    }

    /// <summary>
    /// Retries a contact stored while disabled, as long as manageOnStay is set and the colliders
    /// still touch.
    /// </summary>
    private void Update()
    {
        if (manageOnStay && maybeWillEnter() &&
            triggerMe && maybeThisColliderWillEnter.IsTouching(thisCollider))
        {
            OnTriggerOrCollisionEnter(maybeThisColliderWillEnter);
        }
    }
    #endregion

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        if (JumpRecoilTo)
        {
            Gizmos.DrawLine(transform.position, JumpRecoilTo.transform.position);
        }
    }

    /// <summary>
    /// Reports IncreaseVarCount so the variable visualizer can list this component as a user of it.
    /// </summary>
    public List<VariableReference> GetVariableReferences()
    {
        List<VariableReference> variableReferences = new List<VariableReference>();

        VariablesVisualizer.AddPlainVariableToList(variableReferences, IncreaseVarCount, this);

        return variableReferences;
    }
}
