/*
 * Marks a vertical and/or horizontal line through this object that the camera centre must stay
 * back from. width and height are half lengths, and a negative value means 10000. Rect gives the
 * area where the line applies, and the gizmo draws it.
 */
using UnityEngine;

/// <summary>
/// An edge that acts as a border to the camera.
/// </summary>
public class CameraEdge : MonoBehaviour {
    
    public bool vertical = true;
    public float height = -1;
    public bool horizontal = true;
    public float width = -1;
    private float MAX = 10000;

    public Rect Rect() {
        // With width 3 and height -1, the rect spans x-3 to x+3 and y-10000 to y+10000.
        Vector2 extreme = new Vector2(width >= 0 ? width : MAX, height >= 0 ? height : MAX);
        return new Rect(this.transform.position.AsV2() - extreme, extreme*2);
    }

    void OnDrawGizmosSelected() {

        Gizmos.color = Color.blue;
        if (vertical) {
            Vector3 from = new Vector3(transform.position.x, Rect().yMin);
            Vector3 to = new Vector3(transform.position.x, Rect().yMax);
            DrawGizmo.Line(from, to, 1);
        }
        if (horizontal) {
            Vector3 from = new Vector3(Rect().xMin, transform.position.y);

            Vector3 to = new Vector3(Rect().xMax, transform.position.y);
            DrawGizmo.Line(from, to, 1);
        }
     }
}
