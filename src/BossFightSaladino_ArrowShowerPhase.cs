/*
 * Runs two ranged boss attacks. Each attack jumps the boss to SaladinoSpawnPoint with its collider
 * set as a trigger, then restores the collider on landing and hands a spawn action to the
 * controller's shared repeater. The regular shower drops a random scatter of arrows inside Area on
 * each wave, and the phase ends through controller.OnPhaseEnded when the repeater finishes. The
 * warm variant drops one arrow on the player's current position each tick and keeps every arrow
 * and shadow in a list, then fades them all out before ending the phase. Both build each arrow
 * through GenerateAndShootArrow, which pairs a falling projectile with a fading-in ground shadow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossFightSaladino_ArrowShowerPhase : MonoBehaviour
{
    /// <summary>
    /// Shared boss controller that both attacks use for the collider, jumps, repeater, sounds,
    /// spawn tracking and the phase-ended callback.
    /// </summary>
    public BossFightSaladinoController controller;


    [Header("Arrow Shower")]
    public Transform SaladinoSpawnPoint;
    public Collider2D Area;
    public GameObject Shadow;
    public float ShadowSize = 0.5f;
    public float ShadowMaxAlpha = 0.6f;
    /// <summary>
    /// Arrows are instantiated this far straight above their target point.
    /// </summary>
    public float VerticalArrowOffset = 250f;
    /// <summary>
    /// Added to the shadow position to get the point the arrow is shot toward.
    /// </summary>
    public Vector2 FinalArrowOffset = new Vector2(-0.1f, 0.7f);
    public int MinQuantity = 8;
    public int MaxQuantity = 20;
    public float ShadowFadeInTime = 2f;
    public GameObject Arrow;
    public int Repetitions = 8;
    public float ColliderMaxDistance = 0.5f;
    public float WaveTime = 3f;
    public float ShadowDisappearWait = 0.5f;
    public float ShadowFadeTime = 0.5f;
    public float ArrowShootTime = 2f;
    public float MinArrowDistance = 3f;
    public AudioClip WhistleClip;
    public AudioClip LandingClip;
    public AudioClip ShootClip;

    public void StartArrowShower()
    {
        // Every entry point and callback returns early once the boss is defeated, so a jump or
        // repeater tick queued before defeat does nothing.
        if (controller.isDefeated()) return;
        // The collider is a trigger during the jump so the boss passes through colliders;
        // OnJumpedForArrowShower turns it back into a solid collider.
        controller.collider.isTrigger = true;
        controller.Jump(SaladinoSpawnPoint, OnJumpedForArrowShower);
    }

    public void OnJumpedForArrowShower()
    {
        if (controller.isDefeated()) return;
        controller.PlayAttackSound();
        controller.collider.isTrigger = false;
        UnityEngine.Events.UnityEvent spawn = new UnityEngine.Events.UnityEvent();
        spawn.AddListener(SpawnArrowShower);
        // The repeater fires SpawnArrowShower, with Repeater.GenerateWaits asked for Repetitions -
        // 1 waits of WaveTime; with the defaults 8 and 3 that is 7 waits of 3 seconds.
        controller.repeater.Setup(spawn, false, Repeater.GenerateWaits(WaveTime, Repetitions - 1));
        controller.repeater.SetCallback(controller.OnPhaseEnded);
        // The repeater is enabled through ExecuteDelayed, only after Setup and SetCallback have
        // both been applied.
        Utils.ExecuteDelayed(controller.EnableRepeater, this);
    }

    public void SpawnArrowShower()
    {
        if (controller.isDefeated()) return;
        // Point count and spacing come from MinQuantity, MaxQuantity and MinArrowDistance, and the
        // points are sampled inside Area.
        List<Vector2> spawns = Utils.GenerateSpawnPoints(MinQuantity, MaxQuantity, MinArrowDistance, Area);

        controller.Play(WhistleClip);
        // The landing clip gets ArrowShootTime, the same flight time passed to every arrow in this
        // wave.
        controller.Play(LandingClip, ArrowShootTime);
        foreach (Vector2 spawn in spawns)
        {
            // Regular-shower arrows pass destroy = true, while the warm variant passes false and
            // removes its own arrows by fading them in OnWarmArrowPhaseEnded.
            GenerateAndShootArrow(
                spawn, ArrowShootTime, true
                );
        }
    }

    private IEnumerator ShootSingleVerticalArrow(GameObject arrow, GameObject shadow, Vector2 finalPoint, float totalShootTime, bool destroy)
    {
        yield return Anims.ProjectileFall(arrow, shadow, finalPoint, totalShootTime,
            destroy, controller.ShootCurve,
            ColliderMaxDistance, ShadowDisappearWait, ShadowFadeTime
            );
    }

    [Header("Warm Arrow Shower")]
    public float WaitBefore_Berserk = 1f;
    public int Repetitions_Berserk = 100;
    public float Frequence_Berserk = 0.2f;
    public float ArrowShootTime_Berserk = 2f;
    /// <summary>
    /// Holds the projectile and shadow of every warm-shower arrow, two entries per tick;
    /// OnWarmArrowPhaseEnded and Reset empty it.
    /// </summary>
    private List<GameObject> currentWarmArrowShowerObjs = new List<GameObject>();

    public void StartWarmArrowShower()
    {
        if (controller.isDefeated()) return;
        controller.collider.isTrigger = true;
        controller.Jump(SaladinoSpawnPoint, OnJumpedForWarmArrowShower);
    }

    public void OnJumpedForWarmArrowShower()
    {
        if (controller.isDefeated()) return;
        controller.PlayAttackSound();
        controller.collider.isTrigger = false;
        UnityEngine.Events.UnityEvent spawn = new UnityEngine.Events.UnityEvent();
        spawn.AddListener(SpawnSingleArrowShower);
        // With the defaults of 100 repetitions and 0.2, GenerateWaits is asked for 99 waits of 0.2
        // seconds between single arrows.
        controller.repeater.Setup(spawn, false, Repeater.GenerateWaits(Frequence_Berserk, Repetitions_Berserk - 1));
        controller.repeater.SetCallback(OnWarmArrowPhaseEnded);
        controller.Play(WhistleClip);
        // The repeater starts only WaitBefore_Berserk seconds after the whistle plays.
        Utils.ExecuteDelayed(controller.EnableRepeater, this, WaitBefore_Berserk);
    }

    public void OnWarmArrowPhaseEnded()
    {
        if (controller.isDefeated()) return;
        float fadeDelayPerCheckpoint = 0.02f;
        float currentFadeOutDelayTime = 0f;
        foreach (GameObject arrowShower in currentWarmArrowShowerObjs)
        {
            // Entries may already be destroyed, and Unity's GameObject null check skips them.
            if (!arrowShower) continue;
            SpriteRenderer sprite = arrowShower.GetComponent<SpriteRenderer>();
            if (sprite.color.a > 0.95f)
            {
                currentFadeOutDelayTime += fadeDelayPerCheckpoint;
            }
            // Every surviving arrow and shadow fades from its current alpha to 0 over 0.2 seconds.
            Anims.ChangeAlpha(this, sprite, sprite.color.a, 0f, 0.2f, 0f, true, true);
        }
        currentWarmArrowShowerObjs.Clear();
        Utils.ExecuteDelayed(controller.OnPhaseEnded, this, WaitBefore_Berserk);
    }

    public void SpawnSingleArrowShower()
    {
        if (controller.isDefeated()) return;
        // Each arrow targets wherever the player stands at the moment of that tick.
        Vector2 spawn = (Vector2)Globals.Player.transform.position;
        Pair<GameObject> arrow = GenerateAndShootArrow(
            spawn, ArrowShootTime_Berserk, false
            );
        controller.Play(ShootClip, ArrowShootTime_Berserk);
        currentWarmArrowShowerObjs.Add(arrow.first);
        currentWarmArrowShowerObjs.Add(arrow.second);
    }

    private Pair<GameObject> GenerateAndShootArrow(Vector2 spawn, float shootTime, bool destroyAfterShoot)
    {
        // The arrow starts directly above the spawn point, VerticalArrowOffset higher.
        Vector2 groundArrowSpawn = new Vector2(0, VerticalArrowOffset);
        GameObject shadow = controller.FadeIntoExistance(Shadow, spawn, ShadowMaxAlpha, ShadowFadeInTime);
        shadow.transform.localScale = (Vector3.one) * ShadowSize;
        GameObject projectile = Instantiate(Arrow, spawn + groundArrowSpawn, Quaternion.Euler(0, 0, -90));
        // Both objects are registered with the controller through AddToSpawn.
        controller.AddToSpawn(shadow);
        controller.AddToSpawn(projectile);
        StartCoroutine(ShootSingleVerticalArrow(
            projectile, shadow, spawn + FinalArrowOffset, shootTime, destroyAfterShoot
            ));
        // Returns the projectile as first and the shadow as second; only the warm shower uses the
        // return value.
        return new Pair<GameObject>(projectile, shadow);
    }

    /// <summary>
    /// Forgets the warm-shower objects without fading or destroying them.
    /// </summary>
    internal void Reset()
    {
        currentWarmArrowShowerObjs.Clear();
    }
}
