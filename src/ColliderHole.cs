/*
 * Reshapes a two-path polygon collider so that a gap of holeHeight is centred on holePosition. The
 * lowest points of path 0 move to the top of the gap and the highest points of path 1 move to its
 * bottom. It runs during gizmo drawing, so the gap updates in the editor.
 */
using UnityEngine;


public class ColliderHole : MonoBehaviour
{
    public float holePosition = 0f, holeHeight = 0f;
    PolygonCollider2D collider2D;

    void Start()
    {
        collider2D = GetComponent<PolygonCollider2D>();
    }

    private void OnDrawGizmos() {
        UpdateHolePosition();
    }

    public void UpdateHolePosition() {
        collider2D = GetComponent<PolygonCollider2D>();
        Vector2[] upper = collider2D.GetPath(0);
        Vector2[] lower = collider2D.GetPath(1);

        setExtremePoints(true, upper);
        setExtremePoints(false, lower);

    }

    private void setExtremePoints(bool lowest, Vector2[] points) {

        // Starting values past any real point, so the first loop finds the lowest or highest y.
        float height = lowest ? 2000 : -2000;

        for (int i = 0; i<points.Length;i++) {
            bool pointRelevant = points[i].y < height;
            bool otherRelevant = points[i].y > height;
            if ((lowest && pointRelevant) || (!lowest && otherRelevant)) {
                height = points[i].y;
            }
        }

        for (int i = 0; i < points.Length; i++) {
            // With holePosition 3 and holeHeight 2, the bottom points of path 0 go to y 4 and the
            // top points of path 1 go to y 2.
            float rel = holeHeight / 2f;
            if (!lowest) rel *= -1;

            // Every point within 0.05 of the extreme moves, so a flat edge moves as a whole.
            if (Utils.NearEnough(points[i].y, height, 0.05f)) {
                points[i].y = holePosition + rel;
            } 
        }

        collider2D.SetPath((lowest) ? 0:1, points);
    }
}
