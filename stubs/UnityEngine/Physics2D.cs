// Stand-in for the Unity engine's 2D physics (not the real engine): colliders with real shape tests
// (box, circle, polygon; a composite collider has no shape of its own), rigidbodies that move by
// MovePosition and velocity once per physics step, and the contact pass that sends the trigger and
// collision messages. No solver: bodies pass through each other; only the messages are produced.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps every attached Rigidbody2D and Collider2D in static lists. StepContacts, run once per
    /// physics step, moves the live bodies, tests each live collider pair once through CanContact
    /// and the Shape2D overlap test, and compares the touching pairs with those of the previous
    /// step to send Enter, Stay or Exit messages. Unlike the engine, there is no gravity, drag or
    /// layer filtering.
    /// </summary>
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezeRotation = 4,
        FreezePosition = FreezePositionX | FreezePositionY,
        FreezeAll = FreezePosition | FreezeRotation,
    }

    /// <summary>A 2D body: moves the transform by MovePosition/MoveRotation and by its velocity at each physics step.</summary>
    public class Rigidbody2D : Component
    {
        internal static readonly List<Rigidbody2D> all = new List<Rigidbody2D>();
        internal Vector2? pendingPosition;
        internal float? pendingRotation;

        internal override void Attach(GameObject go)
        {
            base.Attach(go);
            all.Add(this);
        }

        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;
        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }
        public bool simulated { get; set; } = true;
        public float mass { get; set; } = 1f;
        public RigidbodyConstraints2D constraints { get; set; }
        public Vector2 velocity { get; set; }

        public Vector2 position
        {
            get => transform.position;
            // Writes the transform at once. In the engine, the body moves at once, but its
            // transform is only updated at the next physics step.
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation
        {
            // Reads the transform's z angle, so the value always lies in [0, 360). The engine's
            // body rotation is not wrapped and keeps accumulating past 360 or below 0.
            get => transform.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }

        /// <summary>Moves the body to the position at the next physics step.</summary>
        public void MovePosition(Vector2 position) => pendingPosition = position;
        /// <summary>Turns the body to the angle (degrees) at the next physics step.</summary>
        public void MoveRotation(float angle) => pendingRotation = angle;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic || mass <= 0f) return;
            velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
        }

        internal bool Live => !destroyed && simulated && gameObject != null && gameObject.activeInHierarchy;

        internal void Step(float dt)
        {
            if (pendingPosition.HasValue) position = pendingPosition.Value;
            else if (bodyType != RigidbodyType2D.Static && velocity != Vector2.zero)
            {
                var v = velocity;
                if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0f;
                if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0f;
                // Only velocity moves the body, with no gravity, drag or collision response. The
                // engine also pulls dynamic bodies by Physics2D.gravity times gravityScale at each
                // step.
                position += v * dt;
            }
            if (pendingRotation.HasValue) rotation = pendingRotation.Value;
            pendingPosition = null;
            pendingRotation = null;
        }
    }

    /// <summary>A joint's settings, kept as set (no solver).</summary>
    public class DistanceJoint2D : Behaviour
    {
        public float distance { get; set; } = 1f;
    }

    public class HingeJoint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        public Vector2 anchor { get; set; }
        public Vector2 connectedAnchor { get; set; }
        public bool useLimits { get; set; }
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;
    }

    /// <summary>A 2D collider. The concrete shape, placed by the transform, decides bounds and overlaps.</summary>
    public abstract class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> all = new List<Collider2D>();

        internal override void Attach(GameObject go)
        {
            base.Attach(go);
            all.Add(this);
        }

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        /// <summary>The Rigidbody2D on this object or the nearest parent.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>The world-space box round the shape (zero size at the transform when there is no shape).</summary>
        public Bounds bounds
        {
            get
            {
                var shape = Shape();
                var b = new Bounds(new Vector3(0f, 0f, transform.position.z), Vector3.zero);
                if (shape.IsCircle)
                {
                    b.center = new Vector3(shape.center.x, shape.center.y, transform.position.z);
                    b.extents = new Vector3(shape.radius, shape.radius, 0f);
                    return b;
                }
                var pts = shape.paths.SelectMany(p => p).ToList();
                if (pts.Count == 0) { b.center = transform.position; return b; }
                float minX = pts.Min(p => p.x), maxX = pts.Max(p => p.x), minY = pts.Min(p => p.y), maxY = pts.Max(p => p.y);
                b.SetMinMax(new Vector3(minX, minY, transform.position.z), new Vector3(maxX, maxY, transform.position.z));
                return b;
            }
        }

        /// <summary>Whether the world point lies inside the shape (edges count).</summary>
        public bool OverlapPoint(Vector2 point) => Shape().Contains(point);

        /// <summary>The point of the shape nearest to the position (the position itself when inside).</summary>
        public Vector2 ClosestPoint(Vector2 position) => Shape().Closest(position);

        /// <summary>Whether the two colliders are in contact now: both live, allowed to touch, and their shapes overlap.</summary>
        public bool IsTouching(Collider2D collider) =>
            collider != null && Live && collider.Live && Physics2D.CanContact(this, collider) && Shape().Overlaps(collider.Shape());

        internal bool Live
        {
            get
            {
                if (destroyed || !enabled || gameObject == null || !gameObject.activeInHierarchy) return false;
                var rb = attachedRigidbody;
                return rb == null || rb.simulated;
            }
        }

        internal abstract Shape2D Shape();

        internal Vector2 World(Vector2 local) => transform.TransformPoint(new Vector3(local.x + offset.x, local.y + offset.y, 0f));
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Shape2D Shape()
        {
            float hx = size.x / 2f, hy = size.y / 2f;
            return Shape2D.Polygons(new[] { new[] { World(new Vector2(-hx, -hy)), World(new Vector2(hx, -hy)), World(new Vector2(hx, hy)), World(new Vector2(-hx, hy)) } });
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override Shape2D Shape()
        {
            var s = transform.lossyScale;
            return Shape2D.Circle(World(Vector2.zero), radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)));
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        List<Vector2[]> paths = new List<Vector2[]>
        {
            new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) },
        };

        /// <summary>The first path's points, in local space.</summary>
        public Vector2[] points
        {
            get => paths.Count > 0 ? (Vector2[])paths[0].Clone() : new Vector2[0];
            set => SetPath(0, value);
        }

        public int pathCount
        {
            get => paths.Count;
            set
            {
                while (paths.Count > value) paths.RemoveAt(paths.Count - 1);
                while (paths.Count < value) paths.Add(new Vector2[0]);
            }
        }

        public Vector2[] GetPath(int index) => (Vector2[])paths[index].Clone();

        public void SetPath(int index, Vector2[] points)
        {
            if (index >= paths.Count) pathCount = index + 1;
            paths[index] = (Vector2[])(points ?? new Vector2[0]).Clone();
        }

        internal override Shape2D Shape() => Shape2D.Polygons(paths.Select(p => p.Select(World).ToArray()).ToArray());
    }

    /// <summary>Merges the shapes of colliders marked for it; none are, so it has no shape of its own.</summary>
    public class CompositeCollider2D : Collider2D
    {
        internal override Shape2D Shape() => Shape2D.Polygons(new Vector2[0][]);
    }

    /// <summary>A world-space shape: a circle or a set of closed polygons.</summary>
    internal struct Shape2D
    {
        const float Eps = 1e-5f;
        public bool IsCircle;
        public Vector2 center;
        public float radius;
        public Vector2[][] paths;

        public static Shape2D Circle(Vector2 c, float r) => new Shape2D { IsCircle = true, center = c, radius = r, paths = new Vector2[0][] };
        public static Shape2D Polygons(Vector2[][] p) => new Shape2D { paths = p.Where(x => x.Length > 0).ToArray() };

        public bool Empty => !IsCircle && paths.Length == 0;

        public bool Contains(Vector2 p)
        {
            if (IsCircle) return (p - center).sqrMagnitude <= (radius + Eps) * (radius + Eps);
            foreach (var path in paths)
                if (InPolygon(path, p) || EdgeDistance(path, p) <= Eps) return true;
            return false;
        }

        public Vector2 Closest(Vector2 p)
        {
            if (Contains(p)) return p;
            if (IsCircle) return center + (p - center).normalized * radius;
            Vector2 best = p;
            float bestD = float.PositiveInfinity;
            foreach (var path in paths)
                for (int i = 0; i < path.Length; i++)
                {
                    var q = ClosestOnSegment(path[i], path[(i + 1) % path.Length], p);
                    float d = (q - p).sqrMagnitude;
                    if (d < bestD) { bestD = d; best = q; }
                }
            return best;
        }

        /// <summary>Shapes that only touch count as overlapping.</summary>
        public bool Overlaps(Shape2D o)
        {
            if (Empty || o.Empty) return false;
            if (IsCircle && o.IsCircle) return (center - o.center).magnitude <= radius + o.radius + Eps;
            if (IsCircle) return o.Contains(center) || (o.Closest(center) - center).magnitude <= radius + Eps;
            if (o.IsCircle) return o.Overlaps(this);
            foreach (var a in paths)
                foreach (var b in o.paths)
                {
                    if (a.Any(p => Contains(b, p)) || b.Any(p => Contains(a, p))) return true;
                    for (int i = 0; i < a.Length; i++)
                        for (int j = 0; j < b.Length; j++)
                            if (SegmentsIntersect(a[i], a[(i + 1) % a.Length], b[j], b[(j + 1) % b.Length])) return true;
                }
            return false;
        }

        public Vector2 Center()
        {
            if (IsCircle) return center;
            var pts = paths.SelectMany(p => p).ToList();
            if (pts.Count == 0) return Vector2.zero;
            return new Vector2((pts.Min(p => p.x) + pts.Max(p => p.x)) / 2f, (pts.Min(p => p.y) + pts.Max(p => p.y)) / 2f);
        }

        static bool Contains(Vector2[] poly, Vector2 p) => InPolygon(poly, p) || EdgeDistance(poly, p) <= Eps;

        static bool InPolygon(Vector2[] poly, Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                if ((poly[i].y > p.y) != (poly[j].y > p.y) &&
                    p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                    inside = !inside;
            }
            return inside;
        }

        static float EdgeDistance(Vector2[] poly, Vector2 p)
        {
            float best = float.PositiveInfinity;
            for (int i = 0; i < poly.Length; i++)
                best = Math.Min(best, (ClosestOnSegment(poly[i], poly[(i + 1) % poly.Length], p) - p).magnitude);
            return best;
        }

        static Vector2 ClosestOnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            var ab = b - a;
            float len = ab.sqrMagnitude;
            if (len < 1e-12f) return a;
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / len);
            return a + ab * t;
        }

        static float Cross(Vector2 a, Vector2 b, Vector2 c) => (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);

        static bool SegmentsIntersect(Vector2 p1, Vector2 p2, Vector2 q1, Vector2 q2)
        {
            float d1 = Cross(q1, q2, p1), d2 = Cross(q1, q2, p2), d3 = Cross(p1, p2, q1), d4 = Cross(p1, p2, q2);
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0))) return true;
            return (ClosestOnSegment(q1, q2, p1) - p1).magnitude <= Eps || (ClosestOnSegment(q1, q2, p2) - p2).magnitude <= Eps
                || (ClosestOnSegment(p1, p2, q1) - q1).magnitude <= Eps || (ClosestOnSegment(p1, p2, q2) - q2).magnitude <= Eps;
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        /// <summary>Points away from the other collider, toward this one.</summary>
        public Vector2 normal { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
    }

    /// <summary>What a collision message carries, seen from the receiving side (collider is the other one).</summary>
    public class Collision2D
    {
        internal ContactPoint2D[] contactList = new ContactPoint2D[0];

        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Rigidbody2D otherRigidbody { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider?.gameObject;
        public Transform transform => gameObject?.transform;
        public ContactPoint2D[] contacts => (ContactPoint2D[])contactList.Clone();
        public ContactPoint2D GetContact(int index) => contactList[index];
    }

    public static class Physics2D
    {
        static readonly Dictionary<(Collider2D, Collider2D), bool> previous = new Dictionary<(Collider2D, Collider2D), bool>(new PairComparer());

        // By reference: a destroyed collider compares equal to null (and to any other destroyed one) with ==.
        sealed class PairComparer : IEqualityComparer<(Collider2D, Collider2D)>
        {
            public bool Equals((Collider2D, Collider2D) x, (Collider2D, Collider2D) y) => ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2);
            public int GetHashCode((Collider2D, Collider2D) p) => p.Item1.GetInstanceID() * 397 ^ p.Item2.GetInstanceID();
        }

        /// <summary>
        /// Two colliders may touch when they are not on the same body and at least one has a body; a solid
        /// (non-trigger) pair also needs one dynamic body, as kinematic and static bodies don't collide.
        /// </summary>
        internal static bool CanContact(Collider2D a, Collider2D b)
        {
            // Layers are never consulted, so pairs that the engine would skip through its layer
            // collision matrix still touch in this stub.
            if (a == b) return false;
            Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
            if (ra == null && rb == null) return false;
            if (ra != null && ra == rb) return false;
            if (a.isTrigger || b.isTrigger) return true;
            return (ra != null && ra.bodyType == RigidbodyType2D.Dynamic) || (rb != null && rb.bodyType == RigidbodyType2D.Dynamic);
        }

        /// <summary>
        /// The physics step: moves the bodies, finds the touching pairs, and sends Enter/Stay/Exit for
        /// triggers or collisions (Exit also when a side was disabled or destroyed). While time is stopped
        /// (time scale 0) there is no step.
        /// </summary>
        internal static void StepContacts()
        {
            if (Time.deltaTime <= 0f) return;
            Rigidbody2D.all.RemoveAll(r => r.destroyed || r.gameObject == null || r.gameObject.destroyed);
            Collider2D.all.RemoveAll(c => (c.destroyed || c.gameObject == null || c.gameObject.destroyed) && !previous.Keys.Any(k => ReferenceEquals(k.Item1, c) || ReferenceEquals(k.Item2, c)));
            foreach (var body in Rigidbody2D.all.ToList())
                if (body.Live) body.Step(Time.deltaTime);

            var live = Collider2D.all.Where(c => c.Live).ToList();
            var shapes = live.ToDictionary(c => c, c => c.Shape());
            var current = new Dictionary<(Collider2D, Collider2D), bool>(new PairComparer());
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    if (!CanContact(a, b) || !shapes[a].Overlaps(shapes[b])) continue;
                    var key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    current[key] = a.isTrigger || b.isTrigger;
                }

            var events = new List<(Collider2D a, Collider2D b, bool trigger, string phase)>();
            foreach (var pair in current)
                events.Add((pair.Key.Item1, pair.Key.Item2, pair.Value, previous.ContainsKey(pair.Key) ? "Stay" : "Enter"));
            foreach (var pair in previous)
                if (!current.ContainsKey(pair.Key)) events.Add((pair.Key.Item1, pair.Key.Item2, pair.Value, "Exit"));
            previous.Clear();
            foreach (var pair in current) previous[pair.Key] = pair.Value;

            foreach (var (a, b, trigger, phase) in events)
            {
                if (trigger)
                {
                    Deliver(a, "OnTrigger" + phase + "2D", b);
                    Deliver(b, "OnTrigger" + phase + "2D", a);
                }
                else
                {
                    Deliver(a, "OnCollision" + phase + "2D", MakeCollision(a, b));
                    Deliver(b, "OnCollision" + phase + "2D", MakeCollision(b, a));
                }
            }
        }

        // As in the engine, contact messages also reach disabled scripts; the object must be active.
        static void Deliver(Collider2D self, string message, object arg)
        {
            if (self.gameObject == null || self.gameObject.destroyed || !self.gameObject.activeInHierarchy) return;
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var go in targets)
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                    if (!mb.destroyed && mb.awoken && mb.gameObject.activeInHierarchy) EngineLoop.Send(mb, message, arg);
        }

        static Collision2D MakeCollision(Collider2D self, Collider2D other)
        {
            var c = new Collision2D
            {
                collider = other,
                otherCollider = self,
                rigidbody = other.attachedRigidbody,
                otherRigidbody = self.attachedRigidbody,
            };
            c.relativeVelocity = (c.rigidbody != null ? c.rigidbody.velocity : Vector2.zero) - (c.otherRigidbody != null ? c.otherRigidbody.velocity : Vector2.zero);
            if (self.destroyed || other.destroyed || self.gameObject == null || other.gameObject == null) return c;
            Shape2D s = self.Shape(), o = other.Shape();
            Bounds bs = self.bounds, bo = other.bounds;
            Vector2 normal;
            if (s.IsCircle || o.IsCircle)
            {
                var sc = s.Center();
                normal = (sc - o.Closest(sc)).normalized;
                if (normal == Vector2.zero) normal = (sc - o.Center()).normalized;
            }
            else
            {
                // The axis of least overlap between the two boxes, pointing toward this collider.
                float overlapX = Math.Min(bs.max.x, bo.max.x) - Math.Max(bs.min.x, bo.min.x);
                float overlapY = Math.Min(bs.max.y, bo.max.y) - Math.Max(bs.min.y, bo.min.y);
                // Uses the axis-aligned bounds, so the normal always lies along x or y, even for a
                // rotated box or a slanted polygon edge. The engine reports the true surface
                // normal.
                normal = overlapX < overlapY
                    ? new Vector2(bs.center.x >= bo.center.x ? 1f : -1f, 0f)
                    : new Vector2(0f, bs.center.y >= bo.center.y ? 1f : -1f);
            }
            var lo = new Vector2(Math.Max(bs.min.x, bo.min.x), Math.Max(bs.min.y, bo.min.y));
            var hi = new Vector2(Math.Min(bs.max.x, bo.max.x), Math.Min(bs.max.y, bo.max.y));
            // Always gives a single contact at the centre of the two bounds' overlap. The engine
            // reports up to two points that lie on the shapes themselves.
            c.contactList = new[] { new ContactPoint2D { point = (lo + hi) / 2f, normal = normal, collider = other, otherCollider = self } };
            return c;
        }
    }
}
