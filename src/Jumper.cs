/*
 * Moves a target object along a parabolic arc over a set time, turning it toward an optional end
 * angle. A shadow object slides in a straight line below the target, shrinking toward mid-jump and
 * growing back. Jump starts the MoveArc coroutine. MoveArc unparents the shadow so it does not
 * follow the arc, then reattaches it and invokes the callback at the end. SmallJump2 chains hops
 * in place by passing itself as the callback. The debug fields let Update bounce between p1 and p2
 * whenever jump is ticked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Jumper : MonoBehaviour
{
    public GameObject JumperGameObject;
    public float JumpTime = 0.5f;

    [Header("Shadow")]
    public GameObject ShadowObject;
    public Vector3 minShadowScale = new Vector3(1, 1, 1);
    public Vector3 topShadowScale = new Vector3(0.5f, 0.5f, 0.5f);

    // Debug
    [Header("Debug")]
    public Vector2 p1;
    public Vector2 p2;
    public bool jump;
    public bool goingToPOne;
    public float height = 1f;
    /// <summary>
    /// Latches true the first time the shadow is seen as a child of the target. Nothing here sets
    /// it back to false, so RechildifyShadow keeps reparenting the shadow after every later jump.
    /// </summary>
    private bool wasShadowChild;

    internal void SmallJump(System.Action callback = null, float? angle = null)
    {
        // The end point is 0.3 units above the current position. The arc still peaks at height
        // above the higher end, then lands on that raised point.
        Vector2 a = JumperGameObject.transform.position + new Vector3(0f, 0.3f);
        Jump(a, callback, angle);
    }

    /// <summary>
    /// Each jump's callback starts the next call with iterate reduced by one. For example, iterate
    /// 2 hops twice and then invokes callback. Iterate 0 invokes callback at once without any hop.
    /// </summary>
    internal void SmallJump2(System.Action callback = null, float? angle = null, int iterate = 1)
    {
        if (iterate == 0)
        {
            callback?.Invoke();
            return;                
        }

        System.Action next = () => {
            SmallJump2(callback, angle, iterate - 1);
        };

        // The start and end are the same point, so Parabolerp takes its vertical Bezier branch and
        // the object goes straight up and comes back down.
        Jump(JumperGameObject.transform.position, next, angle);
    }

    // Start is called before the first frame update
    void Start()
    {
        if (JumperGameObject == null)
        {
            JumperGameObject = gameObject;
        }
        // p1 is the spawn position. goingToPOne starts false, so the first debug jump goes to p2.
        p1 = JumperGameObject.transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if (jump)
        {
            jump = false;
            Jump(goingToPOne ? p1 : p2);
            goingToPOne = !goingToPOne;
        }
    }

    public void Jump(Vector2 finalPosition, System.Action callback = null, float? angle = null)
    {
        Vector2 start = JumperGameObject.transform.position;
        StartCoroutine(MoveArc(start, finalPosition, JumpTime, angle, callback));
    }

    public void Jump(Vector2 finalPosition, float jumpTime, System.Action callback = null, float? angle = null)
    {
        Vector2 start = JumperGameObject.transform.position;
        StartCoroutine(MoveArc(start, finalPosition, jumpTime, angle, callback));
    }

    bool IsShadowChild() {        
        if (ShadowObject == null) {
            return false;        
        }

        // The parent relation is recorded in wasShadowChild before DechildifyShadow breaks it, so
        // RechildifyShadow can restore it.
        bool val = ShadowObject.transform.parent == JumperGameObject.transform;
        if (val) {
            wasShadowChild = val;        
        }
        return val;
    }

    IEnumerator MoveArc(Vector2 now, Vector2 end, float jumpTime, float? endAngleMaybe, System.Action callback)
    {
        Vector2 shadowStart = Vector2.zero;
        Vector2 shadowEnd = Vector2.zero;
        Vector2 shadowOffset = Vector2.zero;


        float startAngle = JumperGameObject.transform.eulerAngles.z;
        float endAngle = endAngleMaybe.HasValue ? endAngleMaybe.Value : startAngle;

        if (ShadowObject != null) {
            DechildifyShadow();
            // The starting gap between the target and its shadow is kept at the end. shadowStart
            // equals the shadow's current position, and shadowEnd is the end point minus the same
            // gap.
            shadowOffset = now - ShadowObject.transform.position.AsV2();
            shadowStart = now - shadowOffset;            
            shadowEnd = end - shadowOffset;
        }

        float t = 0;

        // t grows by frame time over jumpTime, so jumpTime 0.5 at 60 fps takes about 30 frames.
        // The first frame draws t = 0, and the last drawn t is below 1.
        while (t < 1) {
            JumperGameObject.transform.position = Parabolerp(now, end, height, t);
            UpdateShadow(shadowStart, shadowEnd, t);

            float value = Utils.LerpAngle(startAngle, endAngle, now.x < end.x, t);

            JumperGameObject.transform.SetZAngle(value);

            yield return null;

            t += Time.deltaTime / jumpTime;
        }
        // The target snaps to the exact end pose, because the loop stops before t reaches 1.
        JumperGameObject.transform.position = end;
        JumperGameObject.transform.SetZAngle(endAngle);

        if (ShadowObject != null) {
            ShadowObject.transform.localScale = minShadowScale;
            ShadowObject.transform.position = shadowEnd;
        }

        RechildifyShadow();

        callback?.Invoke();
    }

    internal void ResetRotation()
    {
        DechildifyShadow();
        JumperGameObject.transform.SetZAngle(0);
        RechildifyShadow();
    }

    void DechildifyShadow() {
        if (IsShadowChild()) {
            ShadowObject.transform.parent = JumperGameObject.transform.parent;
        }
    }

    void RechildifyShadow() {
        if (ShadowObject && wasShadowChild) {
            ShadowObject.transform.parent = JumperGameObject.transform;
        }
    }

    void UpdateShadow(Vector2 shadowStart, Vector2 shadowEnd, float t)
    {
        if (ShadowObject != null) {
            ShadowObject.transform.position = Vector2.Lerp(shadowStart, shadowEnd, t);
            // The scale goes from minShadowScale at t = 0 to topShadowScale at t = 0.5, then back
            // to min at t = 1. For example, t = 0.25 gives halfway between min and top.
            Vector3 scale = Vector3.Lerp(minShadowScale, topShadowScale, t * 2);
            if (t > 0.5f) {
                scale = Vector3.Lerp(topShadowScale, minShadowScale, 2 * (t - 0.5f));
            }
            ShadowObject.transform.localScale = scale;
        }
    }

    Vector2 Parabolerp(Vector2 start, Vector2 end, float height, float t)
    {
        float x;
        float y;
        // The target height sits `height` above the higher of the two endpoints.
        float newHeight = Mathf.Max(start.y, end.y) + height;

        // f(x) = a*x^2 + b*x + c
        // x = lerp(start, end, t)

        float startX = start.x;
        float startY = start.y;
        float endX = end.x;
        float endY = end.y;

        float xDenominator = (endX - startX) * (endX - startX);

        // A squared horizontal span within 0.05 of zero is treated as a vertical jump, because the
        // quadratic below divides by that span.
        if (Utils.NearEnough(xDenominator, 0, 0.05f))
        {
            x = startX;
            // This is a quadratic Bezier with newHeight as its control value, so the middle of the
            // jump reaches (startY + 2·newHeight + endY)/4. For example, start and end y of 0 with
            // height 1 top out at 0.5.
            y = Bezier(startY, newHeight, endY, t);
        }
        else
        {
            // The numerators of a, b and c, each over the squared span, give the parabola through
            // both endpoints that equals newHeight at the horizontal midpoint. For example, (0,0)
            // to (2,0) with height 1 gives a = −4/4 = −1, b = 8/4 = 2, c = 0, so f(1) = 1.
            float aNumerator = 2 * (-2 * newHeight + endY + startY);
            float bNumerator = -(-4 * newHeight * (endX + startX) + endX * (endY 
                + 3 * startY) + startX * (3 * endY + startY));
            float cNumerator = (endX + startX) * (endX * startY + endY * startX) - 4 * newHeight * endX * startX;
            x = Mathf.Lerp(startX, endX, t);
            y = (aNumerator * x * x + bNumerator * x + cNumerator) / xDenominator;
        }        

        return new Vector2(x, y);
    }

    // https://forum.unity.com/threads/b-zier-path-problem.1243168/#post-7881105
    public float Bezier(float a, float b, float c, float t) {
        float ab = Utils.UnclampedLerp(a, b, t), bc = Utils.UnclampedLerp(b, c, t);
        return Utils.UnclampedLerp(ab, bc, t);
    }

}
