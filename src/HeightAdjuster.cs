/*
 * Moves rigidbodies inside this trigger vertically so they follow a polyline of curve points as
 * they move sideways. Trigger enter and exit keep one record per body in bodies, counting how many
 * of its colliders overlap. In each FixedUpdate, a body that has moved more than 0.1 in x since
 * its record gets the curve height at its old and new x. The difference is added up and applied in
 * whole 0.1 steps, and the remainder carries over to later updates.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-body record. partialDeltaY holds height change not yet applied, totalDeltaY adds up every
/// change seen, and colliders counts the body's colliders overlapping the trigger.
/// </summary>
public class HeightAdjusterSupport
{
    public Rigidbody2D body;
    public Vector2 lastPosition;
    public float partialDeltaY;
    public float totalDeltaY;
    public int colliders;
}

public class HeightAdjuster : MonoBehaviour
{
    public List<GameObject> curve = new List<GameObject>();
    /// <summary>
    /// Keyed by the entering collider's attached rigidbody, so a body with several colliders has a
    /// single entry.
    /// </summary>
    private Dictionary<Rigidbody2D, HeightAdjusterSupport> bodies = new Dictionary<Rigidbody2D, HeightAdjusterSupport>();

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // A body's further colliders are only counted, so it stays until its last one leaves.
        if (bodies.TryGetValue(collision.attachedRigidbody, out var inside))
        {
            inside.colliders++;
            return;
        }
        HeightAdjusterSupport support = new HeightAdjusterSupport();
        support.body = collision.attachedRigidbody;
        support.lastPosition = collision.attachedRigidbody.transform.position;
        support.partialDeltaY = 0;
        support.colliders = 1;
        bodies.Add(collision.attachedRigidbody, support);
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        // A count still above zero means another collider of the body remains inside. A count
        // reaching zero, or a body with no entry, goes to the removal.
        if (bodies.TryGetValue(collision.attachedRigidbody, out var inside) && --inside.colliders > 0)
        {
            return;
        }
        bodies.Remove(collision.attachedRigidbody);
    }

    private void FixedUpdate()
    {
        if (bodies.Count == 0)
        {
            return;
        }

        foreach (Rigidbody2D body in bodies.Keys)
        {
            // lastPosition changes only inside this branch, so horizontal drift under 0.1 builds
            // up across updates until it passes the threshold.
            if(Mathf.Abs((body.position - bodies[body].lastPosition).x) > 0.1)
            {
                HeightAdjusterSupport support = bodies[body];

                //Height at the last position and at the current position
                float fromHeight = CalculateHeightAtX(support.lastPosition.x);
                float toHeight = CalculateHeightAtX(body.transform.position.x);
                float deltaY = toHeight - fromHeight;

                // Add the deltaY to the y of the affected object as
                // long as deltaY is greater than a given step
                support.partialDeltaY += deltaY;
                support.totalDeltaY += deltaY;

                float desiredDeltaY = support.partialDeltaY;
                float appliedDeltaY = 0f;
                // Example: a partialDeltaY of 0.25 gives an appliedDeltaY of 0.2 and leaves about
                // 0.05 to carry into the next update.
                while(desiredDeltaY > 0.1f)
                {
                    appliedDeltaY += 0.1f;
                    desiredDeltaY -= 0.1f;
                }
                while (desiredDeltaY < -0.1f)
                {
                    appliedDeltaY -= 0.1f;
                    desiredDeltaY += 0.1f;
                }

                if (Mathf.Abs(appliedDeltaY) >= 0.1f)
                {
                    body.transform.position = body.transform.position + Vector3.up * appliedDeltaY;
                }

                support.partialDeltaY = desiredDeltaY;
                support.lastPosition = body.transform.position;

            }
        }
    }

    /// <summary>
    /// Interpolates linearly between neighbouring points. The points must be ordered by ascending
    /// x, and an x outside their span returns the end point's y.
    /// </summary>
    private float CalculateHeightAtX(float x)
    {
        int i = 0;
        int j = 0;

        //Add consideration for out-of-range
        if(x < curve[0].transform.position.x)
        {
            return curve[0].transform.position.y;
        }
        else if (x >= curve[curve.Count-1].transform.position.x)
        {
            return curve[curve.Count - 1].transform.position.y;
        }
        else
        {
            //Find two elements in the array
            for (int k = 0; k < curve.Count; k++)
            {
                // Finds the first point right of x; an x at or past the last point returned above.
                if (curve[k].transform.position.x > x)
                {
                    Debug.Log("Found at " + curve[k].transform.position.x + " ( > " + x + ")");
                    j = k;
                    i = k - 1;
                    break;
                }
            }

            Debug.Log("left Infex " + i + " ("+curve[i].transform.localPosition.y + ")"
                + "  right Index " + j + " (" + curve[j].transform.localPosition.y + ")");

            //Calculate tanget
            float tanget = ((curve[j].transform.position.y - curve[i].transform.position.y)
                / (curve[j].transform.position.x - curve[i].transform.position.x));

            // Example: points (0,0) and (2,1) give a slope of 0.5, so x = 1 returns 0.5.
            return curve[i].transform.position.y + (x - curve[i].transform.position.x) * tanget;
        }
    }

    /// <summary>
    /// Draws the curve in the editor as cyan segments between consecutive points.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        for (int i = 0; i < curve.Count - 1; i++)
        {
            DrawGizmo.Line(curve[i].transform.position, curve[i + 1].transform.position, 1f);
        }
    }
}
