/*
 * Runs the spin resource: while the spin input is held and spinning is allowed, mana drains one
 * unit per second of fixed time and the spin animation and sound start, otherwise it refills at
 * the same rate up to ManaTotal. Emptying the pool disables mana until it is completely full
 * again, when the bar is recoloured. FixedUpdate drives everything, freezing mana on faint and
 * draining it toward zero on death. PlayerMainController blocks spinning through SetCanSpin and
 * InterruptSpinning during dialogue and cutscenes.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Rigidbody2D), typeof(SpriteRenderer))]
public class PlayerManaController : MonoBehaviour
{
    [Header("Values")]
    public float ManaTotal = 5.0f;
    public float ManaCurrent = 5.0f;

    /// <summary>
    /// AllowSpin is switched from outside; ManaEnabled turns false when the pool empties and back
    /// on only once it is full.
    /// </summary>
    internal bool AllowSpin = true;
    internal bool ManaEnabled = true;

    [Header("UI")]
    public FillBar ManaBar;
    [Header("Particle")]
    public ParticleSystem Splash;

    [Header("SFX")]
    public AudioSource source;
    public AudioClip[] SFX_Sounds;
    public float SFX_FadeOutDuration;

    /// <summary>
    /// Index of the next clip to play, cycling through SFX_Sounds.
    /// </summary>
    int currentClipId;

    bool mIsSpinning;

    bool isPressing;

    private PlayerMainController player;

    /// <summary>
    /// Lets ManaUpdate detect the tick on which spinning starts or stops.
    /// </summary>
    bool wasSpinningLastFrame;

    bool isStoppingSoundAlready;

    private void Start()
    {
        ManaBar.UpdateValues(ManaCurrent, ManaTotal, ManaEnabled);
        player = GetComponent<PlayerMainController>();
        // The inspector value of source is replaced by the AudioSource found on this object.
        source = GetComponent<AudioSource>();
    }

    public void OnKeyPress(InputAction.CallbackContext context)
    {
        // Started and Performed both count as held; only Canceled releases.
        isPressing = context.phase != InputActionPhase.Canceled;
    }

    private void FixedUpdate()
    {
        if (!player.isDeadOrFaint())
        {
            ManaUpdate();
        }
        else
        {
            if (player.isDead)
            {
                ManaDepletionUpdate();
            }
        }
    }

    internal void InterruptSpinning()
    {
        // Spinning is cut at once and allowed again after 0.5 s regardless of later calls.
        SetCanSpin(false);
        mIsSpinning = false;
        SetSpinAnimation(mIsSpinning);
        Utils.ExecuteDelayed(SetCanSpin, this, 0.5f);
    }

    void SetCanSpin()
    {
        SetCanSpin(true);
    }
    public void SetCanSpin(bool value)
    {
        AllowSpin = value;
    }

    internal void SplashAnimation(Vector3 direction)
    {
        if (Splash != null)
        {
            // Rotates the splash's parent around z. Facing down (0,-1) gives 90 - 90 = 0; facing
            // right (1,0) gives 180 - 90 = 90; facing up (0,1) takes the other branch, 90 + 90 =
            // 180.
            float angle = Vector3.Angle(direction, -Vector3.right) - 90;
            if (direction.y > 0)
            {
                angle = Vector3.Angle(direction, Vector3.right) + 90;
            }
            Vector3 startRotation = new Vector3(0f, 0f, angle);
            Splash.transform.parent.transform.rotation = Quaternion.Euler(startRotation);
            Splash.Play();
        }
    }

    private void ManaDepletionUpdate()
    {
        // Each step removes a share proportional to the current value, so the bar shrinks ever
        // more slowly: 5 mana at a 0.02 s step loses 0.1 on the first tick.
        ManaCurrent = Mathf.MoveTowards(ManaCurrent, 0, Time.fixedDeltaTime * ManaCurrent);
        // The slowing decay would never quite reach zero, so it snaps to zero at 0.1 and hides the
        // bar.
        if (ManaCurrent <= 0.1f)
        {
            ManaCurrent = 0.0f;
            ManaBar.gameObject.SetActive(false);
        }
        else
        {
            ManaBar.UpdateValues(ManaCurrent, ManaTotal, ManaEnabled);
        }
    }

    private void ManaUpdate()
    {
        if (!player.isCutsceneMode)
        {

            // With 0.01 left and a 0.02 s step, mana reaches -0.01, ManaEnabled turns false and no
            // Spin event fires that tick; from then on the else branch refills it.
            if (AllowSpin && isPressing && ManaEnabled && ManaCurrent > 0)
            {
                mIsSpinning = true;
                ManaCurrent -= Time.fixedDeltaTime;

                if (ManaCurrent <= 0.0f)
                {
                    ManaEnabled = false;
                }
                else
                {
                    PlayerEvents.Instance().Spin();
                }
                // The sound plays only on the tick spinning begins, not every tick.
                if (wasSpinningLastFrame != mIsSpinning)
                {
                    PlaySound();
                }
            }
            else
            {
                mIsSpinning = false;
                ManaCurrent += Time.fixedDeltaTime;

                if (ManaCurrent >= ManaTotal)
                {
                    ManaCurrent = ManaTotal;
                    // Mana is re-enabled only at a completely full pool, not as soon as it is
                    // above zero.
                    if (!ManaEnabled)
                    {
                        ManaEnabled = true;
                        ManaBar.LerpToEnabledColor();
                    }
                }
                if (wasSpinningLastFrame != mIsSpinning)
                {
                    StopSound();
                }
            }


            ManaBar.UpdateValues(ManaCurrent, ManaTotal, ManaEnabled);
            SetSpinAnimation(mIsSpinning);
            wasSpinningLastFrame = mIsSpinning;
        }
    }

    /// <summary>
    /// True during any of the three spin states on animator layer 0; MoveUpdate uses it to freeze
    /// walking while spinning plays.
    /// </summary>
    internal bool isSpinAnimationGoing()
    {
        AnimatorStateInfo animState = player.animator.GetCurrentAnimatorStateInfo(0);
        return animState.IsName("Base Layer.SpinStart") || animState.IsName("Base Layer.SpinLoop") || animState.IsName("Base Layer.SpinStop");
    }

    internal void SetSpinAnimation(bool value)
    {
        if (player?.animator != null)
        {
            player.animator.SetBool("Spin", value);
        }
    }

    internal void StartSpinAnimation()
    {
        SetSpinAnimation(true);

    }
    internal void StopSpinAnimation()
    {

        SetSpinAnimation(false);
    }
    private void PlaySound()
    {
        if (source && SFX_Sounds.Length > 0)
        {
            // Round-robin over the clips: with three clips the order is 0, 1, 2, 0; the played
            // clip is also left assigned to the source.
            source.PlayOneShot(SFX_Sounds[currentClipId]);
            source.clip = SFX_Sounds[currentClipId];
            currentClipId = (currentClipId + 1) % SFX_Sounds.Length;
        }
    }
    private void StopSound()
    {
    }
}
