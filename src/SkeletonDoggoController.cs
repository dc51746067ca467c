/*
 * Drives a skeleton dog enemy through a timed state cycle. It roams in random directions while
 * IDLE, aims at the player while CHARGING, lunges with an impulse and deals damage while DASHING,
 * recoils in STOP, and waits in RECOVER before roaming again. Assigning state or facing does the
 * side work: animator parameters, the damage trigger, countdown resets, the active collider and
 * the reflection offset. FixedTick advances the cycle by counting countdown down with
 * fixedDeltaTime. A hit reported by DamageOnTrigger ends a dash early through OnPlayerBitten.
 */
using System;
using UnityEngine;

public class SkeletonDoggoController : TickOnlyFixed
{
    public const string SPEED_PARAM = "Speed";
    public const string START_BITE_PARAM = "StartBite";
    public const string STOP_BITE_PARAM = "StopBite";

    [SerializeField]
    private STATES _state;
    [SerializeField]
    private FACING _facing;

    [SerializeField]
    private Rigidbody2D rb;
    [SerializeField]
    private Collider2D[] facingColliders;
    [SerializeField]
    private Animator anim;
    [SerializeField]
    private DamageOnTrigger dmgOnTrigger;
    [SerializeField]
    private float roamingSpeed = 2f;

    [SerializeField]
    private float roamingTime = 2f;
    [SerializeField]
    private float chargingTime = 1.5f;
    [SerializeField]
    private float maxDashingTime = 1.5f;
    [SerializeField]
    private float recoverTime = 0.5f;
    [SerializeField]
    private float dashForce = 15f;

    /// <summary>
    /// Seconds left in the current timed state. The state setter sets it on entry to CHARGING,
    /// DASHING and RECOVER.
    /// </summary>
    [SerializeField]
    private float countdown;

    [SerializeField]
    private Vector2 dir;

    [SerializeField]
    private SpriteReflectionRenderer reflectionRenderer;
    /// <summary>
    /// Indexed by FACING, so the entries follow the order DOWN, LEFT, UP, RIGHT.
    /// </summary>
    [SerializeField]
    private float[] reflectionOffsetForDirections = new float[] { -4f, -2.5f, -2.5f, -2.5f };

    public STATES state 
    {
        get
        {
            return _state;
        }

        set
        {
            _state = value;
  
            switch(value)
            {
                // Entering IDLE leaves countdown unchanged. Coming from RECOVER it is already at
                // or below zero, so the next FixedTick picks a fresh roaming direction at once.
                case STATES.IDLE:
                    Debug.Log("IDLE");
                    anim.SetFloat(SPEED_PARAM, 1f);
                    dmgOnTrigger.triggerMe = false;
                    break;
                case STATES.CHARGING:
                    Debug.Log("CHARGING");
                    anim.SetFloat(SPEED_PARAM, 2f);
                    dmgOnTrigger.triggerMe = false;
                    countdown = chargingTime;
                    break;
                case STATES.DASHING:
                    Debug.Log("DASHING");
                    anim.SetTrigger(START_BITE_PARAM);
                    dmgOnTrigger.triggerMe = true;
                    countdown = maxDashingTime;
                    break;
                case STATES.STOP:
                    Debug.Log("STOP");
                    anim.SetFloat(SPEED_PARAM, 0f);
                    anim.SetTrigger(STOP_BITE_PARAM);
                    dmgOnTrigger.triggerMe = false;
                    break;
                case STATES.RECOVER:
                    Debug.Log("RECOVER");
                    anim.SetFloat(SPEED_PARAM, 0f);
                    dmgOnTrigger.triggerMe = false;
                    countdown = recoverTime;
                    break;
            }
        }
    }

    public enum STATES
    {
        IDLE, CHARGING, DASHING, STOP, RECOVER
    }

    public enum FACING
    {
        DOWN, LEFT, UP, RIGHT
    }

    public FACING facing 
    {
        get
        {
            return _facing;
        }
        set
        {
            _facing = value;

            // Both facingColliders and reflectionOffsetForDirections need an entry at this index.
            // The two loops switch off every other collider and its object, leaving exactly one
            // active.
            int index = (int)_facing;

            reflectionRenderer.SetVerticalOffset(reflectionOffsetForDirections[index]);

            anim.SetFloat("Facing", index);

            for (int i = 0; i < index; i++)
            {
                facingColliders[i].enabled = false;
                facingColliders[i].gameObject.SetActive(false);
            }

            facingColliders[index].enabled = true;
            facingColliders[index].gameObject.SetActive(true);

            for (int i = index + 1; i < facingColliders.Length; i++)
            {
                facingColliders[i].enabled = false;
                facingColliders[i].gameObject.SetActive(false);
            }
        }
    }

    // Start is called before the first frame update
    public void Start()
    {
        if (!rb)
        {
            rb = GetComponent<Rigidbody2D>();
        }

        if (!anim)
        {
            anim = GetComponent<Animator>();
        }

        if (!dmgOnTrigger)
        {
            dmgOnTrigger = GetComponent<DamageOnTrigger>();
        }

        if(!reflectionRenderer)
        {
            Debug.LogError("No Sprite Reflection Renderer assigned!");
        }

        // Registers the bite handler, so a hit reported by the damage trigger switches the dog to
        // STOP.
        dmgOnTrigger.onPlayerHitDelegate.Add(OnPlayerBitten);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        dmgOnTrigger.onPlayerHitDelegate.Clear();
    }

    public void OnPlayerBitten(bool isHit, Vector2 direction)
    {
        Debug.Log("Bit the player!");
        // The hit flag and direction are not used. Any reported hit moves the dog to STOP, whose
        // FixedTick step applies the recoil.
        state = STATES.STOP;
    }

    private FACING EvaluateFacing(Vector2 direction)
    {
        // Picks the dominant axis; ties go to the vertical branch, and a zero vector gives UP.
        // E.g. for (0.6, -0.8), |y| is larger and negative, so the result is DOWN.
        if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
        {
            if (direction.x < 0f)
            {
                return FACING.LEFT;

            }
            else
            {
                return FACING.RIGHT;

            }
        }
        else
        {
            if (direction.y < 0f)
            {
                return FACING.DOWN;

            }
            else
            {
                return FACING.UP;

            }
        }
    }

    protected override void FixedTick()
    {
        switch(state)
        {
            case STATES.IDLE:

                rb.MovePosition(rb.position + dir * roamingSpeed * Time.fixedDeltaTime);

                countdown -= Time.fixedDeltaTime;

                if(countdown <= 0f)
                {
                    countdown = roamingTime;

                    // Each component is drawn from [-1, 1] and then normalized. Velocity is zeroed
                    // so leftover physics motion does not add to the walk.
                    dir.x = UnityEngine.Random.Range(-1f, 1f);
                    dir.y = UnityEngine.Random.Range(-1f, 1f);
                    dir.Normalize();

                    facing = EvaluateFacing(dir);

                    rb.velocity = Vector2.zero;
                }

                break;

            case STATES.CHARGING:

                rb.velocity = Vector2.zero;
                // dir is re-aimed at the player every step, so facing tracks them during the
                // wind-up. It is only normalized when the dash fires.
                dir = Globals.Player.transform.position - transform.position;
                facing = EvaluateFacing(dir);

                countdown -= Time.fixedDeltaTime;

                if(countdown <= 0f)
                {
                    dir.Normalize();
                    // An impulse of dashForce × mass changes velocity by dashForce, so the lunge
                    // speed does not depend on mass (15 units/s with the default).
                    rb.AddForce(dir * dashForce * rb.mass, ForceMode2D.Impulse);

                    state = STATES.DASHING;
                }

                break;

            case STATES.DASHING:

                countdown -= Time.fixedDeltaTime;

                if (countdown <= 0f)
                {
                    rb.velocity = Vector2.zero;
                    state = STATES.STOP;
                }

                break;

            case STATES.STOP:

                // This state lasts a single step. dir still holds the normalized dash direction,
                // so this pushes back at a tenth of the dash speed (1.5 units/s by default) before
                // recovery.
                rb.velocity = Vector2.zero;
                rb.AddForce(-dir * dashForce / 10f * rb.mass, ForceMode2D.Impulse);

                state = STATES.RECOVER;

                break;

            case STATES.RECOVER:

                countdown -= Time.fixedDeltaTime;

                if(countdown <= 0f)
                {
                    state = STATES.IDLE;
                }


                break;
        }
    }
}
