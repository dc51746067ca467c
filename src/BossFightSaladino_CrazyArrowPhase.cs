/*
 * Runs the boss's homing-arrow attacks. After the jump to SaladinoSpawnPoint, either one arrow
 * (crazy) or one arrow per SpawnPoint entry (nuts) fades in. Each arrow then loops: it rotates
 * toward the player, pauses, and flies along a Bezier arc that lands near the player. An arrow
 * stores its remaining shot count in its GameObject name. RotateCrazyArrow decrements that count
 * and starts another rotation; at zero it fades the arrow out and removes it from
 * activeCrazyArrows and the camera target group. The phase ends through controller.OnPhaseEnded
 * once the last active arrow is retired.
 */
using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BossFightSaladino_CrazyArrowPhase : MonoBehaviour, Resettable
{

    [Header("Controller")]
    public BossFightSaladinoController controller;


    [Header("Crazy Arrow")]
    public Transform SaladinoSpawnPoint;
    public GameObject Arrow;
    /// <summary>
    /// Rotation speed in degrees per second when the boss is not berserk.
    /// </summary>
    public float RotateSpeed = 1f;
    /// <summary>
    /// x is the minimum and y the maximum pause, in seconds, between aiming and firing.
    /// </summary>
    public Vector2 WaitTimeRange = new Vector2(0.1f, 0.3f);
    public float ShootTime = 1f;
    /// <summary>
    /// The landing point lies this far past the player along the arrow's aim direction.
    /// </summary>
    public float ShootDistance = 1f;
    public int Repetitions = 5;
    public AudioClip CrazyArrowCharge;
    public AudioClip CrazyArrowShoot;
    public List<Sprite> CrazyArrowAnimation;
    public CinemachineTargetGroup CineMacTargetGroup;
    /// <summary>
    /// Landing points outside this collider are moved to its closest point.
    /// </summary>
    public Collider2D LandArea;
    /// <summary>
    /// Arrows still cycling; when this list becomes empty the phase ends.
    /// </summary>
    private List<GameObject> activeCrazyArrows = new List<GameObject>();

    [Header("Nuts Arrow")]
    public List<Transform> SpawnPoint = new List<Transform>();
    public float RotateSpeed_NutsArrow = 150f;
    public Vector2 WaitTimeRange_NutsArrow = new Vector2(0.1f, 0.3f);
    [Header("Shockwave")]
    public GameObject ShockWaveContainer;
    public GameObject ShockWave;
    public Vector2 ShockWaveSpawnOffset = new Vector2(0, -1);
    [Header("Final Swirl Size")]
    public float finalWhirlAnchor1Offset = 1f;
    public Vector2 landOffset = new Vector2(0, -1);
    public Vector2 finalWhirlAnchor2Offset = new Vector2(0, 1);

    public Resettable.WHEN WhenShouldReset()
    {
        return Resettable.WHEN.ONLY_MANUALLY;
    }

    /// <summary>
    /// Forgets the active arrows without destroying them or removing them from the camera group.
    /// </summary>
    public void Reset()
    {
        activeCrazyArrows.Clear();
    }

    public void StartCrazyArrow()
    {
        if (controller.isDefeated()) return;
        controller.collider.isTrigger = true;
        controller.Jump(SaladinoSpawnPoint, OnJumpedForCrazyArrow);
    }

    public void StartAbsolutelyNutsArrow()
    {
        if (controller.isDefeated()) return;
        controller.collider.isTrigger = true;
        controller.Jump(SaladinoSpawnPoint, OnJumpedForAbsolutelyNutsArrow);
    }


    public void InitCrazyArrow(Vector2 spawnPoint)
    {
        controller.collider.isTrigger = false;
        GameObject arrow = SpawnCrazyArrow(spawnPoint);
        // The name holds the remaining shot count as text, which RotateCrazyArrow reads back with
        // short.Parse, so Repetitions must fit in a short. With 5, the count steps 5→4→…→0 over
        // five shots, and the arrow retires on the call that finds 0.
        arrow.name = Repetitions + "";
        controller.AddToSpawn(arrow);
        // The first rotation waits 0.5 seconds; later rotations use the overload that passes no
        // delay.
        RotateCrazyArrow(arrow, 0.5f);
        activeCrazyArrows.Add(arrow);
        // Adds the arrow to the Cinemachine target group with weight 0.5 and radius 1 so the
        // camera keeps it in frame.
        CineMacTargetGroup?.AddMember(arrow.transform, 0.5f, 1f);
    }


    public void OnJumpedForCrazyArrow()
    {
        if (controller.isDefeated()) return;
        controller.Play(CrazyArrowCharge);
        controller.Animate(CrazyArrowAnimation);
        // Only the first spawn point is used here.
        InitCrazyArrow(SpawnPoint.First().position);
    }

    public void OnJumpedForAbsolutelyNutsArrow()
    {
        if (controller.isDefeated()) return;
        controller.Play(CrazyArrowCharge);
        controller.Animate(CrazyArrowAnimation);
        foreach (Transform child in SpawnPoint)
        {
            InitCrazyArrow(child.position);
        }
    }

    public GameObject SpawnCrazyArrow(Vector2 spawnPoint)
    {
        return controller.FadeIntoExistance(Arrow, spawnPoint, 1f, 0.5f, 90f);
    }

    public void RotateCrazyArrow(GameObject arrow)
    {
        RotateCrazyArrow(arrow, 0);
    }

    public void RotateCrazyArrow(GameObject arrow, float delay)
    {
        if (controller.isDefeated()) return;
        // Reads the shot counter stored in the name by InitCrazyArrow.
        int remainingCount = short.Parse(arrow.name);
        if (remainingCount > 0)
        {
            remainingCount--;
            arrow.name = remainingCount + "";
            StartCoroutine(DoRotateArrow(arrow, delay));
        }
        else
        {
            controller.FadeArrow(arrow);
            activeCrazyArrows.Remove(arrow);
            CineMacTargetGroup?.RemoveMember(arrow.transform);
            // In nuts mode each arrow retires on its own, and only the last retirement ends the
            // phase.
            if (activeCrazyArrows.Count <= 0)
            {
                controller.OnPhaseEnded();
            }
        }
    }

    public IEnumerator DoRotateArrow(GameObject arrow, float delay)
    {
        yield return new WaitForSeconds(delay);
        Transform t = arrow.transform;
        Transform p = Globals.Player.transform;
        float degreesToStop = 0;
        // Rotates by a fixed step every frame, always in the same angular direction, until the z
        // angle is within 5 degrees of the bearing to the player.
        do
        {
            yield return null;
            // While paused, the arrow neither turns nor re-reads the bearing, but the loop keeps
            // yielding frames.
            if (!TickUpdate.pause)
            {
                t.Rotate(
                    0,
                    0,
                    Time.deltaTime * (controller.isBerserk ? RotateSpeed_NutsArrow : RotateSpeed),
                    Space.Self
                );
                // The bearing is recomputed each frame so the arrow tracks a moving player.
                degreesToStop = Utils.DegreesBetween(t.position, p.position);
            }
        } while (!Utils.NearEnough(
            t.eulerAngles.z,
            degreesToStop,
            5
        ));

        // Just to be sure
        t.eulerAngles = new Vector3(t.eulerAngles.x, t.eulerAngles.y, Utils.DegreesBetween(t.position, p.position));

        // The pause range is chosen by berserk state, as the rotation speed is.
        yield return new WaitForSeconds(
            Random.Range(
                (controller.isBerserk ? WaitTimeRange_NutsArrow : WaitTimeRange).x,
                (controller.isBerserk ? WaitTimeRange_NutsArrow : WaitTimeRange).y
                )
            );

        ShootNormalCrazyArrow(arrow);
    }


    private void ShootNormalCrazyArrow(GameObject arrow)
    {
        // Turns the arrow's z angle into a unit direction that scales the overshoot offset.
        float radians = Mathf.Deg2Rad * arrow.transform.eulerAngles.z;

        Vector2 offset = new Vector2(
            Mathf.Cos(radians),
            Mathf.Sin(radians)
            ) * ShootDistance;
        Vector2 p1 = arrow.transform.transform.position.AsV2();
        // For example, an arrow aimed at 0 degrees with ShootDistance 1 lands 1 unit to the right
        // of the player.
        Vector2 p3 = Globals.Player.transform.position.AsV2() + offset;
        // A point 10% of the way from start to landing, reused as a handle of both the start and
        // end points.
        Vector2 p2 = Vector2.Lerp(p1, p3, 0.1f);
        if (!LandArea.OverlapPoint(p3))
        {
            p3 = LandArea.ClosestPoint(p3);
        }
        // Horizontal handle of 6 units, negated when the landing point lies left of the arrow so
        // the apex handles follow the direction of travel.
        Vector2 aux = new Vector2(6, 0);
        if (p1.x > p3.x)
        {
            aux *= -1;
        }
        // The arc's apex sits 4 units above p2.
        Vector2 auxMiddle = p2 + new Vector2(0f, 4f);
        Vector2 anchor1 = auxMiddle + aux;
        Vector2 anchor2 = auxMiddle - aux;
        // Three-point curve: start, raised apex, landing point.
        BezierCurve curve = new BezierCurve();
        curve.AddPoint(p1, null, p2);
        curve.AddPoint(auxMiddle, anchor1, anchor2);
        curve.AddPoint(p3, p2, null);

        // Each step of the custom lerp places the body on the curve at parameter t. The finish
        // callback is RotateCrazyArrow, which aims again or retires the arrow.
        StartCoroutine(controller.ShootSingleArrowCustomLerp(
            arrow,
            ShootTime,
            0,
            true,
            (GameObject a, Rigidbody2D body, float t) =>
            {
                BezierShoot(curve, body, t);
            },
            RotateCrazyArrow
        ));

    }


    /// <summary>
    /// Four-point variant that passes through the player, whirls round and lands at landOffset
    /// beside them. On finishing it calls OnArrowLanded, which adds a shockwave before the next
    /// rotation.
    /// </summary>
    private void ShootBoomCrazyArrow(GameObject arrow)
    {
        float radians = Mathf.Deg2Rad * arrow.transform.eulerAngles.z;

        Vector2 offset = new Vector2(
            Mathf.Cos(radians),
            Mathf.Sin(radians)
            ) * finalWhirlAnchor1Offset;
        Vector2 p1 = arrow.transform.transform.position.AsV2();
        Vector2 p4 = Globals.Player.transform.position.AsV2();
        Vector2 pFinal = Globals.Player.transform.position.AsV2();
        Vector2 p2 = Vector2.Lerp(p1, p4, 0.1f);
        Vector2 aux = new Vector2(6, 0);
        if (p1.x > p4.x)
        {
            aux *= -1;
            // Mirrors the landOffset field itself rather than a local copy, so the flipped sign
            // persists into later calls.
            landOffset = new Vector2(-landOffset.x, landOffset.y);
        }
        pFinal += landOffset;
        Vector2 auxMiddle = p2 + new Vector2(0f, 4f);
        Vector2 anchor1 = auxMiddle + aux;
        Vector2 anchor2 = auxMiddle - aux;
        // Handle past the player along the aim direction, scaled by finalWhirlAnchor1Offset.
        Vector2 p3 = p4 + offset;

        Vector2 finalaux = pFinal + finalWhirlAnchor2Offset;

        BezierCurve curve = new BezierCurve();
        curve.AddPoint(p1, null, p2);
        curve.AddPoint(auxMiddle, anchor1, anchor2);
        curve.AddPoint(p4, p2, p3);
        curve.AddPoint(pFinal, finalaux, null);

        bool shocked = false;

        StartCoroutine(controller.ShootSingleArrowCustomLerp(
            arrow,
            ShootTime,
            0,
            true,
            (GameObject x, Rigidbody2D body, float t) =>
            {
                BezierShoot(curve, body, t);
                if (t >= 0.95 && !shocked)
                {
                    shocked = true;
                }
            },
            OnArrowLanded
        ));
    }

    private void Shock(GameObject arrow)
    {
        // Shakes the camera and spawns a shockwave at the arrow, shifted by ShockWaveSpawnOffset.
        Globals.CameraManager.Shake(3);
        GameObject shockWave = Instantiate(
                    ShockWave,
                    arrow.transform.position + ShockWaveSpawnOffset.AsV3(),
                    Quaternion.Euler(
                        0,
                        0,
                        0
                        )
                );
        // Parented under ShockWaveContainer before Shock is triggered.
        shockWave.transform.parent = ShockWaveContainer.transform;
        shockWave.GetComponent<ShockwaveController>().Shock();
    }

    private void OnArrowLanded(GameObject arrow)
    {
        Shock(arrow);
        // The arrow rests 2 seconds after landing before it aims again.
        Utils.ExecuteDelayed(() => RotateCrazyArrow(arrow), this, 2f);
    }

    private void BezierShoot(BezierCurve curve, Rigidbody2D body, float t)
    {
        // Moves through Rigidbody2D so physics interpolation applies. The rotation is the signed
        // angle from +x to the curve tangent, so the arrow faces along its path.
        body.MovePosition(curve.GetValue(t));
        body.MoveRotation(Vector2.SignedAngle(Vector2.right, curve.getDirection(t)));
    }
}
