/*
 * Draws a marker at this object's position in the editor's scene view: a circle, filled or
 * outlined, or a cross, sized by radius.
 */
using UnityEngine;

public class DrawAsGizmo : MonoBehaviour
{
    public float radius = 0.2f;
	public Color color = Color.white;
	public bool fill = true;

    public GizmoShape shape;

    public enum GizmoShape {
        Circle,
        Cross,
    }


    void OnDrawGizmos()
    {
        Gizmos.color = color;

        if (shape == GizmoShape.Circle) {
            DrawGizmo.Circle(transform.position, radius, fill);
        }
        else if (shape == GizmoShape.Cross) {
            DrawGizmo.Cross(transform.position, radius, 2);
        }

    }
}
