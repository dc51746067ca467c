/*
 * Runs the boss fight as a loop of phases. StartTheBattle, OnPhaseEnded and a finished hit all go
 * through StartNextPhase, which ends the fight at zero life, turns berserk at two life or less,
 * picks the next phase and schedules that phase component's start method. A hit comes in through
 * the distance actor below: onHit jumps the boss to the nearest fall point, and HadFallen takes a
 * life, then either opens a one-time dialogue or resumes the phases. Phase components such as the
 * arrow race use this controller's repeater, collider, jump and arrow coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossFightSaladinoController : MonoBehaviour, Resettable, IVariableReferencer
{
    /// <summary>
    /// GetNextPhase returns TripleStrike on a fixed count and never at random; the next four values
    /// form the normal pool and the last three the berserk pool.
    /// </summary>
    public enum Phase
    {
        TripleStrike,
        VerticalArrowRace,
        HorizontalArrowRace,
        ArrowShower,
        CrazyArrow,

        SuperArrowRace,
        LongAndWarmArrowShower,
        AbsolutelyNutsArrow
    }

    [Header("All Phases")]
    public AnimationCurve ShootCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public Color secondPhaseColor = Color.red;
    private Phase[] normalPhases = new Phase[]
    {
        Phase.VerticalArrowRace,
        Phase.HorizontalArrowRace,
        Phase.ArrowShower,
        Phase.CrazyArrow,
    };

    private Phase[] berserkPhases = new Phase[]
    {
        Phase.SuperArrowRace,
        Phase.LongAndWarmArrowShower,
        Phase.AbsolutelyNutsArrow,
    };
    /// <summary>
    /// Replaces both pools when cheats is on; TripleStrike still comes on its fixed count, and
    /// every other pick comes from this list.
    /// </summary>
    public List<Phase> justDoThesePhases = new List<Phase>();

    [Header("Cheatcodes")]
    public bool cheats;
    public BackgroundMusicData startMusicIntraphaseData;

    [Header("Triple Strike")]
    public BossFightSaladino_TripleStrikePhase tripleStrikePhase;

    [Header("Any Arrow Race")]
    public BossFightSaladino_ArrowRacePhase arrowRacePhase;

    [Header("Arrow Shower")]
    public BossFightSaladino_ArrowShowerPhase arrowShowerPhase;

    [Header("Crazy Arrow / Nuts Arrow")]
    public BossFightSaladino_CrazyArrowPhase crazyArrowPhase;

    [Header("On Hit")]
    public Sprite HitSprite;
    public Sprite JumpSprite;
    public float HitSpriteDuration = 1f;
    public AudioClip HitAudioOnHit;
    public AudioClip HitAudioOnFall;
    public int HitCameraShake = 4;
    public AudioClip SaladinoAttackClip;

    [Header("Dialogues")]
    public string midDialogueIdVar;
    public UnityEngine.Events.UnityEvent afterMidDialogue;

    public InGameCutscene afterDefeat;

    /// <summary>
    /// Start fills these from components on this GameObject, so it must run before Reset, a hit or
    /// any phase uses them.
    /// </summary>
    [HideInInspector] public Jumper jumper;
    [HideInInspector] public Shooter shooter;
    [HideInInspector] public Collider2D collider;
    [HideInInspector] public Repeater repeater;
    [HideInInspector] public Repeater secondaryRepeater;
    [HideInInspector] public EasySpriteAnimation easyAnimator;
    [HideInInspector] public EnemyLifeController lifeController;
    [HideInInspector] public BossFightSaladinoDistanceActor distanceActor;
    [HideInInspector] public SpriteRenderer spriteRenderer;
    [HideInInspector] public AudioSource audioSource;

    /// <summary>
    /// Set once life is 2 or less and cleared only by Reset; it chooses the pool here and the wave
    /// wait in the arrow race.
    /// </summary>
    [HideInInspector] public bool isBerserk;
    private Phase currentPhase;
    private int phaseCounter;
    private bool isDead;

    private Sprite defaultSprite;
    /// <summary>
    /// Keeps the mid-fight dialogue to at most one per reset, even while its global variable is
    /// still false.
    /// </summary>
    private bool isHitOnce;

    private Vector3 startPosition;
    /// <summary>
    /// Start creates it as a sibling of the boss, so spawned arrows don't move with the boss when
    /// it jumps, and Reset can destroy them together.
    /// </summary>
    private GameObject spawnedChildrenContainer;
    public Resettable.WHEN WhenShouldReset()
    {
        return Resettable.WHEN.ON_LOAD_FROM_CHECKPOINT;
    }

    /// <summary>
    /// Restores the opening state for a checkpoint reload. It clears the phase, counters and flags,
    /// restores the sprite, tint and position, stops both repeaters, destroys spawned objects and
    /// resets the arrow phases.
    /// </summary>
    public void Reset()
    {
        currentPhase = Phase.TripleStrike;
        isBerserk = false;
        phaseCounter = 0;
        isDead = false;
        isHitOnce = false;
        spriteRenderer.sprite = defaultSprite;
        spriteRenderer.color = Color.white;
        transform.position = startPosition;
        repeater.Stop();
        secondaryRepeater.Stop();

        StopAllCoroutines();

        // Destroy only takes effect at the end of the frame, so destroying children while
        // iterating here does not break the loop.
        foreach(Transform t in spawnedChildrenContainer.transform)
        {
            Destroy(t.gameObject);
        }

        arrowShowerPhase.Reset();
        crazyArrowPhase.Reset();
        arrowRacePhase.Reset();
    }

    /// <summary>
    /// First half of a hit. It stops the triple strike, shows the hit sprite and jumps to the fall
    /// point nearest the boss now; HadFallen runs on landing.
    /// </summary>
    internal void onHit()
    {
        tripleStrikePhase.Stop();

        spriteRenderer.sprite = HitSprite;

        audioSource.PlayOneShot(HitAudioOnHit);
        Utils.LogVars(jumper, tripleStrikePhase, tripleStrikePhase.FallPoints.Nearest(transform));
        jumper.Jump(
            (Vector2)tripleStrikePhase.FallPoints.Nearest(transform).position,
            HadFallen
        );
    }

    private void HadFallen()
    {
        lifeController.Damage(1, Vector3.zero, false, true, DamageType.Blunt);
        Globals.CameraManager.Shake(HitCameraShake);
        audioSource.PlayOneShot(HitAudioOnFall);
        
        // Clearing the flag only after landing makes Act ignore triggers for the whole hit and
        // fall.
        distanceActor.justGotHit = false;

        DialogueTrigger trigger;
        // The dialogue opens only on the first hit since reset, only with a DialogueTrigger on
        // this GameObject, and only while the bool named by midDialogueIdVar is false. In that
        // case afterMidDialogue goes to the dialogue and no phase starts here.
        if (!isHitOnce && TryGetComponent(out trigger) && !Globals.Variables.GetBool(midDialogueIdVar))
        {
            isHitOnce = true;
            Dialogue.Trigger(trigger.StrDialogueId, trigger, afterMidDialogue, true);
        } else
        {
            StartNextPhase(1);
        }
    }

    /// <summary>
    /// Builds the spawn container, routes the shooter's spawns into it and records the sprite and
    /// position that Reset restores.
    /// </summary>
    void Start()
    {
        spawnedChildrenContainer = new GameObject("Saladino Spawned Children Container");
        spawnedChildrenContainer.transform.SetParent(transform.parent);

        jumper = GetComponent<Jumper>();
        shooter = GetComponent<Shooter>();
        shooter.SetSpawnParent(spawnedChildrenContainer.transform);
        // The first Repeater is the primary and the second the secondary, so the GameObject needs
        // at least two, in that order.
        repeater = GetComponents<Repeater>()[0];
        secondaryRepeater = GetComponents<Repeater>()[1];
        collider = GetComponent<Collider2D>();
        lifeController = GetComponent<EnemyLifeController>();
        distanceActor = GetComponent<BossFightSaladinoDistanceActor>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        audioSource = GetComponent<AudioSource>();
        easyAnimator = GetComponent<EasySpriteAnimation>();
        
        defaultSprite = spriteRenderer.sprite;
        startPosition = transform.position;
    }

    public void StartTheBattle()
    {
        StartNextPhase(1);
    }

    public void Play(AudioClip clip, float delay = 0)
    {
        StartCoroutine(DoPlay(clip, delay));
    }

    private IEnumerator DoPlay(AudioClip clip, float delay)
    {
        yield return new WaitForSeconds(delay);
        audioSource.PlayOneShot(clip);
    }

    public void EnableRepeater()
    {
        repeater.locked = false;
    }

    public void EnableSecondaryRepeater()
    {
        secondaryRepeater.locked = false;
    }

    /// <summary>
    /// Does what the private overload does, then takes the player out of cutscene mode.
    /// </summary>
    public void StartNextPhase() {
        StartNextPhase(1);
        Globals.Player.SetCutsceneMode(false);
    }

    /// <summary>
    /// The zero-life check comes first so a killing blow ends the fight instead of picking a phase.
    /// The berserk check runs before GetNextPhase, so the call made when life falls to 2 already
    /// picks from the berserk pool.
    /// </summary>
    private void StartNextPhase(float delayed)
    {
        if (lifeController.current == 0)
        {
            isDead = true;
            repeater.Stop();
            spriteRenderer.color = Color.white;
            afterDefeat.StartCutscene();
            return;
        }

        if (cheats)
        {
            AudioManager.PlayBGM(startMusicIntraphaseData, 0, startMusicIntraphaseData.maxVolume, false, AudioManager.LOADING_OPTION.SYNCHRONIZE_IF_POSSIBLE);
        }

        if (lifeController.current <= 2)
        {
            isBerserk = true;
            spriteRenderer.color = secondPhaseColor;
        }

        Phase nextPhase = GetNextPhase();
        Utils.ExecuteDelayed(ActionForPhase(nextPhase), this, 1);
    }

    /// <summary>
    /// Every pick increments phaseCounter, so with RepeatEvery 3 the picks go random, random,
    /// TripleStrike, random, random, TripleStrike. Counting restarts at 1 after Reset.
    /// </summary>
    private Phase GetNextPhase()
    {
        phaseCounter++;
        if (phaseCounter % tripleStrikePhase.RepeatEvery == 0)
        {
            return Phase.TripleStrike;
        }

        Phase[] phases = isBerserk ? berserkPhases : normalPhases;

        if (cheats) {
            phases = justDoThesePhases.ToArray();
            currentPhase = Phase.TripleStrike;
        }

        Phase phase = Utils.RandomElement(phases, currentPhase);
        currentPhase = phase;
        return phase;
    }

    /// <summary>
    /// Every enum value has a case, so the null default is reached only for a value outside the
    /// enum.
    /// </summary>
    private Action ActionForPhase(Phase phase)
    {
        switch (phase)
        {
            case Phase.TripleStrike:
                return tripleStrikePhase.StartTripleStrike;

            case Phase.VerticalArrowRace:
                return arrowRacePhase.StartVerticalArrowRace;

            case Phase.HorizontalArrowRace:
                return arrowRacePhase.StartHorizontalArrowRace;

            case Phase.ArrowShower:
                return arrowShowerPhase.StartArrowShower;

            case Phase.CrazyArrow:
                return crazyArrowPhase.StartCrazyArrow;

            case Phase.SuperArrowRace:
                return arrowRacePhase.StartSuperArrowRace;

            case Phase.LongAndWarmArrowShower:
                return arrowShowerPhase.StartWarmArrowShower;

            case Phase.AbsolutelyNutsArrow:
                return crazyArrowPhase.StartAbsolutelyNutsArrow;

            default: return null;
        }
    }

    public void PlayAttackSound()
    {
        audioSource.PlayOneShot(SaladinoAttackClip);
    }

    /// <summary>
    /// Phase components check this before each step, so the death of either the boss or the player
    /// halts the loop.
    /// </summary>
    public bool isDefeated()
    {
        return isDead || Globals.Player.isDead;
    }

    public void Animate(List<Sprite> sprites)
    {
        easyAnimator.sprites = sprites;
        easyAnimator.enabled = true;
        easyAnimator.loop = false;
        easyAnimator.Reset();
    }

    /// <summary>
    /// Used as a phase's end callback, for example by the arrow race repeater. It restores the
    /// default sprite and schedules the next phase unless the fight is over.
    /// </summary>
    public void OnPhaseEnded()
    {
        if (isDefeated()) return;

        setDefaultSprite();
        StartNextPhase(1);
    }

    public void setDefaultSprite()
    {
        spriteRenderer.sprite = defaultSprite;
    }

    public void FadeArrow(GameObject arrow)
    {
        SpriteRenderer renderer = arrow.GetComponent<SpriteRenderer>();
        Anims.ChangeAlpha(this, renderer, 1, 0, 0.2f, 0, true, true);
    }

    public GameObject FadeIntoExistance(GameObject obj, Vector2 position, float maxAlpha, float time, float degrees = 0f)
    {
        return Anims.FadeIntoExistance(this, obj, position, maxAlpha, time, degrees);
    }

    public delegate void OnReachedEnd(GameObject obj);

    /// <summary>
    /// The start position is read at this call, before the delay, because the coroutine returned
    /// here only runs once the caller starts it.
    /// </summary>
    public IEnumerator ShootSingleArrow(GameObject arrow, Vector2 finalPoint, float totalShootTime, float delay, bool playSound, OnReachedEnd callback)
    {
        Vector3 startPosition = arrow.transform.position;
        return ShootSingleArrowCustomLerp(arrow, totalShootTime, delay, playSound, (a, body, t) =>
        {
            Vector2 to = Vector3.Lerp(startPosition, finalPoint, ShootCurve.Evaluate(t));
            // MovePosition keeps a Rigidbody2D in step with physics; without a body, the transform
            // is set directly.
            if (body)
            {
                body.MovePosition(to);
            }
            else
            {
                a.transform.position = to;
            }
        }, callback);
    }

    /// <summary>
    /// After delay, lerpFunction gets t rising from 0 toward 1 each frame. A last call at exactly 1
    /// lands the arrow on its target whatever the final step was, and then callback, if given,
    /// receives the arrow.
    /// </summary>
    public IEnumerator ShootSingleArrowCustomLerp(GameObject arrow, float totalShootTime, float delay, bool playSound, Action<GameObject, Rigidbody2D, float> lerpFunction, OnReachedEnd callback)
    {
        Rigidbody2D body = arrow.GetComponent<Rigidbody2D>();
        yield return new WaitForSeconds(delay);
        bool playedSound = false;
        // t stays still while TickUpdate.pause is set. For example, totalShootTime 1 at 0.02 s per
        // frame takes about 50 frames.
        for (float t = 0; t <= 1; t += TickUpdate.pause ? 0 : Time.deltaTime / totalShootTime)
        {
            lerpFunction.Invoke(arrow, body, t);

            // The sound plays once, on the first frame past halfway, and only when playSound is
            // set.
            if (t > 0.5f && !playedSound && playSound)
            {
                playedSound = true;
                Play(arrowRacePhase.ShootClip);
            }
            yield return null;
        }
        lerpFunction.Invoke(arrow, body, 1);
        callback?.Invoke(arrow);
    }

    internal void AddToSpawn(GameObject obj)
    {
        obj.transform.SetParent(spawnedChildrenContainer.transform);
    }

    /// <summary>
    /// The collider stays a trigger during the flight. On landing the collider and default sprite
    /// are restored, then callback is invoked directly, so it must not be null.
    /// </summary>
    public void Jump(Transform target, System.Action callback)
    {
        spriteRenderer.sprite = JumpSprite;
        collider.isTrigger = true;
        jumper.Jump(
            (Vector2)target.position,
            () =>
            {
                collider.isTrigger = false;
                setDefaultSprite();
                callback();
            }
        );
    }

    public List<VariableReference> GetVariableReferences()
    {
        List<VariableReference> variables = new List<VariableReference>();
        variables.AddPlainVariableToList(midDialogueIdVar, this);
        return variables;
    }
}

public class BossFightSaladinoDistanceActor : DistanceActor
{
    private BossFightSaladinoController controller;

    internal bool justGotHit;

    protected override void Init()
    {
        base.Init();
        controller = GetComponent<BossFightSaladinoController>();
    }

    /// <summary>
    /// Returns true only for the call that starts a hit; until HadFallen clears justGotHit, further
    /// calls return false and do nothing.
    /// </summary>
    public override bool Act()
    {
        if (!justGotHit)
        {
            justGotHit = true;
            controller.onHit();
            return true;
        }
        return false;
    }
}
