/*
 * Switches a rolling enemy between a flaming state, where it moves, animates and deals damage, and
 * a wet state, where it stops and does no damage. The state setter applies every side effect of a
 * state at once. onHit, called from RollinoDistanceActor, starts a timer that sets wet and returns
 * to flaming after wetTime. Enabling the object returns it to flaming when goToFlamingOnEnable is
 * set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RollinoController : MonoBehaviour
{
    [SerializeField]
    private STATES _state = STATES.FLAMING;

    public enum STATES
    {
        FLAMING = 0,
        WET = 1
    }

    public STATES state
    {
        get { return _state; }
        set
        {
            // The setter uses components cached in Start, so Start must have run first. Going to
            // flaming also clears justGotHit, so the next hit can register.
            switch (value)
            {
                case STATES.FLAMING:
                    {
                        _state = STATES.FLAMING;
                        body.isKinematic = false;
                        mover.Resume();
                        damageOnTrigger.triggerMe = true;
                        spriteRenderer.sprite = flamingSprite;
                        flamingCollider.gameObject.SetActive(true);
                        flamingCollider.enabled = true;
                        foreach (var flame in flames)
                        {
                            flame.Activate();
                        }
                        animator.enabled = true;
                        distanceActor.justGotHit = false;
                    }
                    break;
                case STATES.WET:
                    {
                        _state = STATES.WET;
                        // Making the body kinematic and pausing the mover keeps the enemy still.
                        // The wet collider is not toggled here.
                        body.isKinematic = true;
                        mover.Pause();
                        damageOnTrigger.triggerMe = false;
                        spriteRenderer.sprite = wetSprite;
                        flamingCollider.gameObject.SetActive(false);
                        flamingCollider.enabled = false;
                        animator.enabled = false;
                        spriteRenderer.sprite = wetSprite;

                        foreach (var flame in flames)
                        {
                            flame.Deactivate();
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }

    [Header("Flaming State")]
    [SerializeField]
    private Sprite flamingSprite;

    [SerializeField]
    private Collider2D flamingCollider;

    [SerializeField]
    private List<LocalTrailRenderer> flames;

    [Header("Wet State")]
    [SerializeField]
    private Sprite wetSprite;

    [SerializeField]
    private Collider2D wetCollider;

    public float wetTime = 3f;
    public bool goToFlamingOnEnable = true;


    private SpriteRenderer spriteRenderer;
    private Rigidbody2D body;
    private RollinoDistanceActor distanceActor;
    private DamageOnTrigger damageOnTrigger;
    private DiagonalMover mover;
    private IEnumerator wetCoroutine;
    private Animator animator;


    // Start is called before the first frame update
    void Start()
    {
        body = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        distanceActor = GetComponent<RollinoDistanceActor>();
        mover = GetComponent<DiagonalMover>();
        animator = GetComponent<Animator>();

        damageOnTrigger = GetComponent<DamageOnTrigger>();
        if (!damageOnTrigger) damageOnTrigger = GetComponentInChildren<DamageOnTrigger>();

        // Prefixes the parent's name: a child named "Hitbox" under "Rollino 2" becomes "Rollino 2
        // - Hitbox".
        flamingCollider.gameObject.name = gameObject.name + " - " + flamingCollider.gameObject.name;
        wetCollider.gameObject.name = gameObject.name + " - " + wetCollider.gameObject.name;
    }

    private void OnEnable()
    {
        if(goToFlamingOnEnable && state != STATES.FLAMING)
        {
            state = STATES.FLAMING;
        }
    }

    internal void onHit()
    {
        Debug.Log(gameObject.name + " IS WET");

        // Stopping the running timer first means a new hit restarts the full wet time, so the old
        // timer cannot end it early.
        if (wetCoroutine != null)
        {
            StopCoroutine(wetCoroutine);
        }

        wetCoroutine = Wet();

        StartCoroutine(wetCoroutine);        
    }

    IEnumerator Wet()
    {
        state = STATES.WET;
        // Waits one frame before clearing justGotHit, so Act cannot count a second hit in the same
        // frame.
        yield return null;
        distanceActor.justGotHit = false;
        // Subtracts the frame just spent, so the wet span totals about wetTime. With wetTime 3 and
        // a 0.02 s frame, it waits 2.98 s.
        yield return new WaitForSeconds(wetTime - Time.deltaTime);
        state = STATES.FLAMING;
    }
}
