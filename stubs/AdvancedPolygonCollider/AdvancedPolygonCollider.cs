// Stand-in for the Advanced Polygon Collider package (not the real package): the component that traces
// a sprite's outline into its PolygonCollider2D in the editor. src/ only adds it; here it keeps the
// collider as it is.
using UnityEngine;

namespace DigitalRuby.AdvancedPolygonCollider
{
    [RequireComponent(typeof(PolygonCollider2D))]
    public class AdvancedPolygonCollider : MonoBehaviour
    {
    }
}
