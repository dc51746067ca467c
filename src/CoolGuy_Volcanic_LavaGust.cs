/*
 * Runs a scripted retreat-and-shoot attack as one coroutine that StateStart starts. The main body
 * shrinks and rises, then loses its collider and moves to the going-down sorting layer before
 * sinking to its lower pivot. Rocks then fall while the camera magnet pans right, where a second
 * body rises and sweeps between two shoot points as a parallel coroutine fires the shooter, then
 * sinks again. The main body retraces its path and gets its layer and collider back, the camera
 * pans back, the shrink frames play reversed, and StateEnd is called.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using UnityToolbag;

public class CoolGuy_Volcanic_LavaGust : CoolGuyVolcanicState
{
    [Header("Retreat Animation")]
    public Transform MainBody;
    public EasySpriteAnimation MainBodySpriteAnimator;
    public float BodyShrinkTime = 0.5f;

    [Header("Body Shrink")]
    public List<Sprite> BodyShrinkFrames;

    [Header("- Going Up")]
    public float RetreatGoingUpTime = 0.5f;
    public Transform RetreatGoingUpPivot;

    [Header("- Going Down")]
    [SortingLayer]
    public int RetreatGoingDownSortingLayer;
    public float RetreatGoingDownWait = 0.5f;
    public float RetreatGoingDownTime = 1;
    [SortingLayer]
    public int RetreatGoingUpSortingLayer;
    public Transform RetreatGoingDownPivot;

    [Header("Appereance")]
    public Transform RightBody;
    public Transform AppereanceStartPoint;
    public Transform AppereanceGoUpPivot;
    public float AppereanceGoUpTime;

    [Header("Camera Magnet Pivots")]
    public CameraMagnet CameraMagnet;
    public Transform CameraMagnetMainPivot;
    public Transform CameraMagnetRightPivot;
    public float CameraMagnetMoveTime = 0.5f;

    [Header("Rocks That Fall")]
    public GameObject LimitRocksContainer;
    FallFromSky[] limitRocks;
    public float RockFallTimeDistance = 0.1f;

    [Header("Shooting")]
    public float WaitBeforeShooting;
    public Shooter Shooter;
    public float Shoot_SkipEvery;
    public float Shoot_SkipCount;
    public float ShootDuration;
    public float ShootFrequency;
    public float ShootPhaseMoveSpeed;
    public Transform ShootPointA;
    public Transform ShootPointB;
    public EasySpriteAnimation ShootingFaceAnimation;
    public List<Sprite> ShootingFaceAnimationFrames;
    Vector3 OriginalMainBodyPosition;

    public override void StateStart()
    {
        base.StateStart();
        // Gathered before the coroutine starts because RockFall reads limitRocks.
        limitRocks = LimitRocksContainer.GetComponentsInChildren<FallFromSky>();
        StartCoroutine(StartRetreatAnimation());
        // Recorded for the last move of the return trip, which puts MainBody back here.
        OriginalMainBodyPosition = MainBody.position;
    }

    IEnumerator StartRetreatAnimation()
    {
        MainBodySpriteAnimator.sprites = BodyShrinkFrames;
        MainBodySpriteAnimator.loop = false;
        // Divides BodyShrinkTime among the frames: 0.5 over 5 frames gives 0.1.
        MainBodySpriteAnimator.frequency = BodyShrinkTime / BodyShrinkFrames.Count;
        MainBodySpriteAnimator.Reset();

        yield return Anims.DoMove(MainBody.gameObject, MainBody.transform.position, RetreatGoingUpPivot.position, RetreatGoingUpTime);
        // The collider goes off once the body is up, so it takes no collisions while away; it
        // returns only after the body is back at OriginalMainBodyPosition.
        SetMainCollider(false);
        SetSortingLayer(MainBody, RetreatGoingDownSortingLayer);
        yield return new WaitForSeconds(RetreatGoingDownWait);
        yield return Anims.DoMove(MainBody.gameObject, MainBody.position, RetreatGoingDownPivot.position, RetreatGoingDownTime);

        // Started, not yielded, so the rocks keep falling while the camera pans and the right body
        // appears.
        StartCoroutine(RockFall());
        yield return Anims.DoMove(CameraMagnet.gameObject, CameraMagnet.transform.position, CameraMagnetRightPivot.position, CameraMagnetMoveTime);
        // RightBody is placed at its start point before it is shown, so it rises from the same
        // spot on every run.
        RightBody.position = AppereanceStartPoint.position;
        RightBody.gameObject.SetActive(true);

        yield return Anims.DoMove(RightBody.gameObject, RightBody.position, AppereanceGoUpPivot.position, AppereanceGoUpTime);
        yield return new WaitForSeconds(WaitBeforeShooting);

        yield return ShootEnumerator();

        yield return Anims.DoMove(RightBody.gameObject, RightBody.position, AppereanceStartPoint.position, RetreatGoingDownTime);

        RightBody.gameObject.SetActive(false);
        yield return new WaitForSeconds(RetreatGoingDownWait);
        // Mirrors the outward path in reverse: rise to the going-up pivot, restore that sorting
        // layer, then drop back to the recorded start.
        yield return Anims.DoMove(MainBody.gameObject, MainBody.position, RetreatGoingUpPivot.position, RetreatGoingDownTime);
        SetSortingLayer(MainBody, RetreatGoingUpSortingLayer);
        yield return Anims.DoMove(MainBody.gameObject, MainBody.position, OriginalMainBodyPosition, RetreatGoingUpTime);
        SetMainCollider(true);
        yield return Anims.DoMove(CameraMagnet.gameObject, CameraMagnet.transform.position, CameraMagnetMainPivot.position, CameraMagnetMoveTime);

        // GetReversed plays the shrink frames backwards to grow the body back before the state
        // ends.
        MainBodySpriteAnimator.sprites = BodyShrinkFrames.GetReversed();
        MainBodySpriteAnimator.loop = false;
        MainBodySpriteAnimator.frequency = BodyShrinkTime / BodyShrinkFrames.Count;
        MainBodySpriteAnimator.Reset();

        StateEnd();
    }

    private void SetMainCollider(bool v)
    {
        // The toggled collider is the one on the sprite animator's object, which is a separate
        // field from MainBody.
        MainBodySpriteAnimator.GetComponent<Collider2D>().enabled = v;
    }

    IEnumerator ShootEnumerator()
    {
        ShootingFaceAnimation.sprites = ShootingFaceAnimationFrames;
        // Started alongside the sweep with the same ShootDuration, so firing and moving run in
        // parallel for that time.
        StartCoroutine(ShootRepetedly(ShootDuration, ShootFrequency, Shooter));
        Vector3 pointToReach = ShootPointA.position;
        yield return Anims.RepeatEnumerator(ShootDuration, t =>
        {
            // MoveTowards steps at most ShootPhaseMoveSpeed per callback, with no deltaTime
            // scaling.
            RightBody.transform.position = Vector3.MoveTowards(RightBody.transform.position, pointToReach, ShootPhaseMoveSpeed);
            // Within 0.05 of the current target, the target flips to the other point; positions
            // are read at the flip, so shoot points that move are still followed.
            if (Utils.NearEnough(RightBody.transform.position, pointToReach, 0.05f))
            {
                if (Utils.NearEnough(ShootPointA.position, pointToReach, 0.05f))
                {
                    pointToReach = ShootPointB.position;
                }
                else
                {
                    pointToReach = ShootPointA.position;
                }
            }
            return false;
        });

    }

    /// <summary>
    /// Not an iterator itself: the counters are created when it is called and live on in the lambda
    /// that RepeatEnumerator calls.
    /// </summary>
    IEnumerator ShootRepetedly(float duration, float frequency, Shooter shooter)
    {
        float frequencyCounter = 0;
        int shootCount = 0;
        int skipStartedAt = 0;
        bool shootEnabled = true;
        return Anims.RepeatEnumerator(duration,
            t =>
            {
                frequencyCounter += Time.deltaTime;
                if (frequencyCounter >= frequency)
                {
                    // Reset to 0 instead of reduced by frequency, so overshoot is dropped: with
                    // frequency 0.1 and frames of 0.03 s, ticks land every 0.12 s.
                    frequencyCounter = 0;
                    if(shootEnabled) 
                        shooter.Shoot();
                    // Ticks are counted whether or not they fire, which is how the silent ticks
                    // measure the pause; with Shoot_SkipCount at 0 the block below is skipped and
                    // every tick fires.
                    shootCount++;
                    // With SkipEvery 4 and SkipCount 2, ticks 1 to 4 fire and 5 to 7 are silent;
                    // the count restarts there, so 8 to 11 fire and so on.
                    if (Shoot_SkipCount > 0)
                    {
                        if (shootCount % Shoot_SkipEvery == 0 && shootEnabled)
                        {
                            shootEnabled = false;
                            skipStartedAt = shootCount;
                        }
                        if (shootCount - skipStartedAt > Shoot_SkipCount && !shootEnabled)
                        {
                            shootEnabled = true;
                            shootCount = 0;
                        }
                    }
                }
                return false;
            }
            );
    }

    IEnumerator RockFall()
    {
        // Stops when StateStart has not gathered limitRocks.
        if (limitRocks == null) yield break;
        // The rocks are reordered with Utils.Scramble and stored back, then released one at a time
        // RockFallTimeDistance apart, so 10 rocks at 0.1 take about a second.
        limitRocks = Utils.Scramble(limitRocks);
        foreach (FallFromSky rock in limitRocks)
        {
            rock.gameObject.SetActive(true);
            rock.Fall();
            yield return new WaitForSeconds(RockFallTimeDistance);
        }
    }

    private void SetSortingLayer(Transform body, int layer)
    {
        foreach (var renderer in body.GetComponentsInChildren<SpriteRenderer>())
        {
            renderer.sortingLayerID = layer;
        }
        // SortingGroup components are set as well, because renderers inside a group are sorted by
        // the group's layer rather than their own.
        foreach (var renderer in body.GetComponentsInChildren<UnityEngine.Rendering.SortingGroup>())
        {
            renderer.sortingLayerID = layer;
        }
    }
}
