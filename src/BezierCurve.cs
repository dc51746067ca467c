/*
 * Evaluates a 2D path made of cubic Bezier segments from control points that each carry optional
 * entry and exit anchors. The points come from an internal list filled by AddPoint. When that list
 * is empty and the flag is set, they come from Transform-backed points set in the inspector
 * instead. GenerateArrayOfPoints flattens the points into a single array. GetTandOffset maps a
 * global t to one segment, and GetValue and getDirection then evaluate the four array entries that
 * start at that segment's offset. Editor gizmos draw the sampled curve and its handles.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public interface IBezierPoint
{
    public Vector2 point { get; set; }
    public Vector2? entryAnchor { get; set; }
    public Vector2? exitAnchor { get; set; }
}
public class BezierPoint : IBezierPoint
{
    public Vector2 point { get; set; }
    public Vector2? entryAnchor { get; set; }
    public Vector2? exitAnchor { get; set; }

    public BezierPoint(Vector2 point, Vector2? entryAnchor, Vector2? exitAnchor)
    {
        this.point = point;
        this.entryAnchor = entryAnchor;
        this.exitAnchor = exitAnchor;
    }
}

/// <summary>
/// Reads and writes the positions of scene Transforms. A null anchor Transform reads as no anchor.
/// Setting an anchor to null drops the Transform reference and leaves the object where it is.
/// </summary>
[System.Serializable]
public class BezierTransformPoint : IBezierPoint
{
    [SerializeField] private Transform tPoint;
    [SerializeField] private Transform tEntryAnchor;
    [SerializeField] private Transform tExitAnchor;

    public Vector2 point
    {
        get => tPoint.position.AsV2();
        set => tPoint.position = value;
    }
    public Vector2? entryAnchor
    {
        get => tEntryAnchor != null ? tEntryAnchor.position.AsV2() : null;
        set
        {
            if (value != null)
                tEntryAnchor.position = value.Value;
            else
                tEntryAnchor = null;
        }
    }
    public Vector2? exitAnchor
    {
        get => tExitAnchor != null ? tExitAnchor.position.AsV2() : null;
        set
        {
            if (value != null)
                tExitAnchor.position = value.Value;
            else
                tExitAnchor = null;
        }
    }
}
public class BezierCurve : MonoBehaviour
{
    private List<IBezierPoint> vectorControlPoints = new List<IBezierPoint>();
    public bool useTranformControlPoints;
    public List<BezierTransformPoint> transformControlPoints;

    public List<IBezierPoint> GetPoints()
    {
        // List<BezierTransformPoint> cannot be returned as List<IBezierPoint>, so the points are
        // copied into a new list. Adding to the returned list does not change the inspector list.
        if (useTranformControlPoints && vectorControlPoints.Count == 0)
        {
            var list = new List<IBezierPoint>();
            list.AddRange(transformControlPoints);
            return list;
        }
        return vectorControlPoints;

    }


    private int GetCurvesCount()
    {
        // n points give n-1 segments. One point gives 0 and an empty list gives -1.
        return GetPoints().Count - 1;
    }

    private Vector2[] GenerateArrayOfPoints()
    {
        List<Vector2> pointsList = new List<Vector2>();

        foreach (IBezierPoint point in GetPoints())
        {
            // Each point contributes its entry anchor, the point itself and its exit anchor, and
            // missing anchors are skipped. The offsets of i*3 line up only when the first point
            // has no entry anchor, the last point has no exit anchor and every inner point has
            // both anchors. For example, 3 such points give 7 entries, and the segments start at 0
            // and 3.
            pointsList.AddIfNotNull(point.entryAnchor);
            pointsList.Add(point.point);
            pointsList.AddIfNotNull(point.exitAnchor);
        }

        return pointsList.ToArray();
    }

    internal void Clear()
    {
        vectorControlPoints?.Clear();
        transformControlPoints?.Clear();
    }

    internal void AddPoint(Vector2 point, Vector2? entryAnchor, Vector2? exitAnchor)
    {
        vectorControlPoints.Add(new BezierPoint(point, entryAnchor, exitAnchor));
    }

    public Vector2 GetValueSingleCurve(float t, int offset)
    {
        Vector2[] points = GenerateArrayOfPoints();
        int count = points.Length;

        Vector2 zero = Vector2.zero;
        // This is the cubic Bernstein form (1-t)^3 P0 + 3(1-t)^2 t P1 + 3(1-t) t^2 P2 + t^3 P3. An
        // index past the end of the array adds zero instead of throwing. t=0 yields P0 and t=1
        // yields P3.
        Vector2 v2 = count <= offset ? zero : Mathf.Pow(1f - t, 3) * points[offset];
        Vector2 v3 = count <= 1 + offset ? zero : 3f * Mathf.Pow(1f - t, 2) * t * points[1 + offset];
        Vector2 v4 = count <= 2 + offset ? zero : 3f * (1f - t) * Mathf.Pow(t, 2) * points[2 + offset];
        Vector2 v5 = count <= 3 + offset ? zero : Mathf.Pow(t, 3) * points[3 + offset];

        return (v2 + v3 + v4 + v5);
    }

    public Vector2 GetDirectionSingleCurve(float t, int offset)
    {
        Vector2[] points = GenerateArrayOfPoints();
        int count = points.Length;

        Vector2 zero = Vector2.zero;

        // Each coefficient is the derivative with respect to t of the matching Bernstein term. For
        // example, d/dt (1-t)^3 = -3t^2+6t-3. The result is not normalized: at t=0 it equals
        // 3(P1-P0).
        Vector2 d2 = count <= offset ? zero : (-3 * Mathf.Pow(t, 2) + 6 * t - 3) * points[offset];
        Vector2 d3 = count <= 1 + offset ? zero : (9 * Mathf.Pow(t, 2) - 12 * t + 3) * points[1 + offset];
        Vector2 d4 = count <= 2 + offset ? zero : (-9 * Mathf.Pow(t, 2) + 6 * t) * points[2 + offset];
        Vector2 d5 = count <= 3 + offset ? zero : 3 * Mathf.Pow(t, 2) * points[3 + offset];

        return (d2 + d3 + d4 + d5);
    }

    /// <summary>
    /// Maps a global t in [0,1] to a local t and a point offset. With 3 segments, t=0.5 falls in
    /// segment 1 and gives a local t of (0.5-0.333)*3=0.5 and an offset of 3. With fewer than two
    /// points the count is 0 or less, the loop never runs and the offset is 0.
    /// </summary>
    public Pair<float, int> GetTandOffset(float t)
    {
        int count = GetCurvesCount();
        float curveSize = 1.0f / count;
        for (int i = 0; i < count; i++)
        {
            float maxlimit = curveSize * (i + 1);
            if (t <= maxlimit)
            {
                return new Pair<float, int>((t - (curveSize * i)) * count, i * 3);
            }
        }
        // A t above 1, or one that float rounding pushes past the last limit, falls into the last
        // segment and is passed on without rescaling. With 3 segments, t=1.2 gives a local t of
        // 1.2 at offset 6.
        return new Pair<float, int>(t, Mathf.Max(count-1, 0) * 3);
    }

    public Vector2 GetValue(float t)
    {
        Pair<float,int> pair = GetTandOffset(t);

        return GetValueSingleCurve(pair.first, pair.second);
    }

    public Vector2 getDirection(float t)
    {
        Pair<float, int> pair = GetTandOffset(t);
     
        return GetDirectionSingleCurve(pair.first, pair.second);
    }

    public float gizmoPrecision = 0.05f;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        var lastPoint = GetValue(0);
        {
            float t = 0;
            while (t <= 1)
            {
                var point = GetValue(t);
                DrawGizmo.Line(lastPoint, point, 3);
                lastPoint = point;
                // The step is scaled by the segment count (at least 1), so each segment gets about
                // 1/gizmoPrecision samples.
                t += gizmoPrecision / Mathf.Max(GetCurvesCount(), 1);
            }
        }

        {
            Gizmos.color = Color.black;
            var points = GenerateArrayOfPoints();
            for (int c = 0; c < GetCurvesCount(); c++)
            {
                int offset = c * 3;
                // Each segment draws two handle lines: from its start point to the next entry, and
                // from the entry before its end point to that end point. The length checks skip
                // handles that a short array does not hold.
                if (points.Length > offset+1)
                {
                    DrawGizmo.Circle(points[offset], 0.2f);
                    DrawGizmo.Circle(points[offset+1], 0.2f, false);
                    Gizmos.DrawLine(points[offset], points[offset+1]);
                }
                if (points.Length > offset+3)
                {
                    DrawGizmo.Circle(points[offset + 2], 0.2f, false);
                    DrawGizmo.Circle(points[offset + 3], 0.2f);
                    Gizmos.DrawLine(points[offset + 2], points[offset + 3]);
                }
            }
        }
    }

}
