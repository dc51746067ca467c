/*
 * Runs the boss's triple-strike attack. The boss jumps to a random SpawnPoints entry. Two
 * repeaters then run side by side: the primary fires controller.shooter in bursts, and the
 * secondary plays a charge sound and a position-dependent animation ahead of each burst. Read as
 * waits, both delay lists repeat with the same period (2.9 s normally, 4.2 s when berserk), and
 * each charge comes longDelay before its burst. The phase ends through controller.OnPhaseEnded
 * when the primary repeater finishes; Stop halts both repeaters.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossFightSaladino_TripleStrikePhase : MonoBehaviour
{
    public int RepeatEvery = 3;

    public BossFightSaladinoController controller;

    public List<Transform> SpawnPoints;
    public List<Transform> FallPoints;
    public AudioClip ChargeClip;
    public AudioClip ShootClip;

    public List<Sprite> TopAnimation;
    public List<Sprite> RightAnimation;
    public List<Sprite> BottomAnimation;

    public void StartTripleStrike()
    {
        if (controller.isDefeated()) return;
        controller.collider.isTrigger = true;
        // The chosen point should be one of the first three entries, because ChargeTripleStrike
        // picks its animation by matching those.
        controller.Jump(SpawnPoints.RandomElement(), OnJumpedForTripleStrike);
    }

    public void OnJumpedForTripleStrike()
    {
        if (controller.isDefeated()) return;
        controller.PlayAttackSound();
        controller.collider.isTrigger = false;
        UnityEngine.Events.UnityEvent shoot = new UnityEngine.Events.UnityEvent();
        // The shooter's sound and listener are set before its Shoot is wired to the repeater.
        controller.shooter.playSound = true;
        controller.shooter.shootSound = ShootClip;
        // Every fired projectile is registered with the controller through OnShot.
        controller.shooter.SetListener(OnShot);
        shoot.AddListener(controller.shooter.Shoot);
        UnityEngine.Events.UnityEvent charge = new UnityEngine.Events.UnityEvent();
        charge.AddListener(ChargeTripleStrike);

        float normalDelay = 0.3f;
        float berserkDelay = 1.3f;
        float longDelay = 2f;

        if (controller.isBerserk)
        {
            // Berserk mode fires five bursts of four shots: three 0.3-second gaps, then 1.3
            // seconds to the fourth shot, then 2.3 seconds to the next burst.
            controller.repeater.Setup(shoot, false,
                longDelay,
                normalDelay,
                normalDelay,
                berserkDelay,
                normalDelay + longDelay,
                normalDelay,
                normalDelay,
                berserkDelay,
                normalDelay + longDelay,
                normalDelay,
                normalDelay,
                berserkDelay,
                normalDelay + longDelay,
                normalDelay,
                normalDelay,
                berserkDelay,
                normalDelay + longDelay,
                normalDelay,
                normalDelay,
                berserkDelay
                );
            // Charges start at once and then repeat every 0.3+0.3+0.3+1.3+2 = 4.2 seconds, the
            // same period as the berserk bursts.
            controller.secondaryRepeater.Setup(charge, false, 0,
                normalDelay + normalDelay + normalDelay + berserkDelay + longDelay,
                normalDelay + normalDelay + normalDelay + berserkDelay + longDelay,
                normalDelay + normalDelay + normalDelay + berserkDelay + longDelay,
                normalDelay + normalDelay + normalDelay + berserkDelay + longDelay
                );
        }
        else
        {
            // Normal mode fires five bursts of three shots, 0.3 seconds apart and 2.3 seconds
            // between bursts.
            controller.repeater.Setup(shoot, false,
                longDelay,
                normalDelay,
                normalDelay,
                normalDelay + longDelay,
                normalDelay,
                normalDelay,
                normalDelay + longDelay,
                normalDelay,
                normalDelay,
                normalDelay + longDelay,
                normalDelay,
                normalDelay,
                normalDelay + longDelay,
                normalDelay,
                normalDelay
                );
            // Charges repeat every 0.9 + 2 = 2.9 seconds, matching the normal burst period.
            controller.secondaryRepeater.Setup(charge, false, 0,
                normalDelay + normalDelay + normalDelay + longDelay,
                normalDelay + normalDelay + normalDelay + longDelay,
                normalDelay + normalDelay + normalDelay + longDelay,
                normalDelay + normalDelay + normalDelay + longDelay
                );
        }
        // Only the primary repeater ends the phase.
        controller.repeater.SetCallback(controller.OnPhaseEnded);
        Utils.ExecuteDelayed(controller.EnableRepeater, this);
        Utils.ExecuteDelayed(controller.EnableSecondaryRepeater, this);
    }

    private void OnShot(GameObject projectile)
    {
        controller.AddToSpawn(projectile);
    }

    private void ChargeTripleStrike()
    {
        controller.Play(ChargeClip);

        // Compares this component's own position with the first three spawn points, which map to
        // the top, right and bottom animations; with no match, no animation plays.
        if (CurrentPositionIs(SpawnPoints[0]))
        {
            controller.Animate(TopAnimation); 
        }
        if (CurrentPositionIs(SpawnPoints[1]))
        {
            controller.Animate(RightAnimation);
        }
        if (CurrentPositionIs(SpawnPoints[2]))
        {
            controller.Animate(BottomAnimation);
        }
    }

    private bool CurrentPositionIs(Transform compareTransform)
    {
        // Positions count as equal within 0.05 units.
        return Utils.NearEnough(transform.position, compareTransform.position, 0.05f);
    }

    public void Stop()
    {
        controller.setDefaultSprite();
        controller.easyAnimator.enabled = false;
        controller.repeater.Stop();
        controller.secondaryRepeater.Stop();
    }
}
