using UnityEngine;

/// <summary>
/// Finds again, on load, the Hole a Fallable had fallen into; saves keep the hole by position.
/// </summary>
public static class HoleAndFallableLoadSupport
{
    private const float Tolerance = 0.01f;

    /// <summary>
    /// The active Hole at (x, y), or null when none is there.
    /// </summary>
    public static Hole FindHoleByPosition(float x, float y)
    {
        foreach (Hole hole in Object.FindObjectsOfType<Hole>())
        {
            Vector3 p = hole.transform.position;
            if (Mathf.Abs(p.x - x) <= Tolerance && Mathf.Abs(p.y - y) <= Tolerance)
            {
                return hole;
            }
        }
        return null;
    }
}
