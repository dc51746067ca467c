/*
 * Moves the player along an arc onto a seat and back off it. Sit saves the current sorting layer,
 * puts the player in cutscene mode with a trigger collider, the sitting animation and the "UI"
 * layer, then starts MoveArc. StandUp clears the animation and starts MoveArc toward the current
 * position plus an offset. MoveArc steps the rigidbody once per frame, then sets isSit and, only
 * when standing, restores control, the collider and the saved layer.
 */
using System.Collections;
using UnityEngine;

public class PlayerSitController : MonoBehaviour
{
    public bool IsAnimating => isAnimating;

    [Tooltip("Don't emulate the jump curve in here. This is vertical elevation, has to start in 0 and end in 1")]
    public AnimationCurve VerticalCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public AnimationCurve InvertedVerticalCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
    public float JumpTime;
    PlayerMainController player;

    internal bool isSit = false;
    bool isAnimating = false;

    int previousPlayerSortingLayer;

    void Start()
    {
        player = GetComponent<PlayerMainController>();
    }

    internal void Sit(Vector2 finalPosition, bool isFlipped)
    {
        // Restored by MoveArc only once a StandUp arc finishes.
        previousPlayerSortingLayer = player.renderer.sortingLayerID;
        player.SetCutsceneMode(true);
        player.collider.isTrigger = true;
        player.animator.SetBool("Sitting", true);
        player.renderer.sortingLayerName = "UI";


        player.renderer.flipX = isFlipped;

        Vector2 nowPosition = player.move.GetPosition();
        StartCoroutine(MoveArc(nowPosition, finalPosition, JumpTime, true));
    }

    IEnumerator MoveArc(Vector2 now, Vector2 end, float jumpTime, bool newSitValue)
    {
        isAnimating = true;
        float value = 0f;
        while (value < 1f)
        {
            float nextX = Utils.UnclampedLerp(now.x, end.x, value);

            // Rising from y=0 to y=2 evaluates VerticalCurve, so elevation 0 to 1 maps to y 0 to
            // 2; falling from 2 to 0 evaluates InvertedVerticalCurve, so 1 to 0 also maps to y 2
            // to 0.
            var evaluationCurve = now.y < end.y ? this.VerticalCurve : this.InvertedVerticalCurve;
            float verticalElevation = evaluationCurve.Evaluate(value);

            // Elevation is the height above the lower end, so the inverted curve runs from the high
            // start (1) down to the low end (0).
            float nextY = Utils.UnclampedLerp(Mathf.Min(now.y, end.y), Mathf.Max(now.y, end.y), verticalElevation);

            player.body.MovePosition(new Vector2(nextX, nextY));
            yield return null; //the important part
            // With JumpTime 0.5 at 60 frames per second, each frame adds about 0.033, so the arc
            // takes about 30 frames.
            value += Time.deltaTime / jumpTime;
        }
        // The loop stops before value 1 is evaluated, so this snaps exactly onto the end point.
        player.body.MovePosition(end);

        isSit = newSitValue;

        if (isSit == false)
        {
            player.SetCutsceneMode(false);
            player.collider.isTrigger = false;
            player.renderer.sortingLayerID = previousPlayerSortingLayer;
        }

        isAnimating = false;
    }

    internal void StandUp(Vector2 offset)
    {
        player.animator.SetBool("Sitting", false);
        player.renderer.flipX = false;

        Vector2 nowPosition = player.move.GetPosition();

        StartCoroutine(MoveArc(nowPosition, nowPosition + offset, JumpTime, false));
    }
}
