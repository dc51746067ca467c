using UnityEngine;

/// <summary>
/// A named area for the magic mirror's dialogues: the player's area picks the lines, and some
/// areas mix in a generic line every few area lines. The area is this object's Collider2D.
/// </summary>
public class AreaGizmo : MonoBehaviour
{
    public string AreaName;
    public bool admitsGenericSentence = true;
    public int genericSentenceEvery = 3;
    public Color color = new Color(1f, 0.5f, 0f, 0.3f);

    /// <summary>
    /// The first area holding position, or null when none does (or there are no areas).
    /// </summary>
    public static AreaGizmo CurrentPlayerArea(AreaGizmo[] areas, Vector3 position)
    {
        if (areas == null)
            return null;
        foreach (AreaGizmo area in areas)
        {
            if (area && area.Contains(position))
                return area;
        }
        return null;
    }

    private bool Contains(Vector2 position)
    {
        Collider2D area = GetComponent<Collider2D>();
        return area && area.OverlapPoint(position);
    }

    private void OnDrawGizmos()
    {
        BoxCollider2D box = GetComponent<BoxCollider2D>();
        if (!box)
            return;
        Gizmos.color = color;
        Gizmos.DrawCube(box.bounds.center, box.bounds.size);
    }
}
