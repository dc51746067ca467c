using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A trail kept in the parent's space, so it follows the moving body it hangs from instead of
/// staying behind in the world. Points older than time drop off; the LineRenderer on this object
/// draws them.
/// </summary>
public class LocalTrailRenderer : MonoBehaviour
{
    public float time = 0.3f;
    public float minVertexDistance = 0.05f;

    private readonly List<Vector3> points = new List<Vector3>();
    private readonly List<float> pointTimes = new List<float>();
    private bool active = true;
    private LineRenderer line;

    private LineRenderer Line
    {
        get
        {
            if (line == null)
            {
                line = GetComponent<LineRenderer>();
                line.useWorldSpace = false;
            }
            return line;
        }
    }

    public void Activate()
    {
        active = true;
        Clear();
        Line.enabled = true;
    }

    public void Deactivate()
    {
        active = false;
        Clear();
        Line.enabled = false;
    }

    private void Clear()
    {
        points.Clear();
        pointTimes.Clear();
        Line.positionCount = 0;
    }

    private void LateUpdate()
    {
        if (!active)
            return;

        Transform space = transform.parent;
        Vector3 p = space ? space.InverseTransformPoint(transform.position) : transform.position;
        if (points.Count == 0 || Vector3.Distance(points[points.Count - 1], p) >= minVertexDistance)
        {
            points.Add(p);
            pointTimes.Add(Time.time);
        }
        while (pointTimes.Count > 0 && Time.time - pointTimes[0] > time)
        {
            points.RemoveAt(0);
            pointTimes.RemoveAt(0);
        }

        // The points live in the parent's space; the line wants them in this object's own.
        Line.positionCount = points.Count;
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 world = space ? space.TransformPoint(points[i]) : points[i];
            Line.SetPosition(i, transform.InverseTransformPoint(world));
        }
    }
}
