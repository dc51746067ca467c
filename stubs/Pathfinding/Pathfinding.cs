// Stand-in for the A* Pathfinding Project (not the real package): there is no graph, a path is the
// straight line from start to end. AIPath walks its transform toward its destination at maxSpeed each
// frame while canMove; AIDestinationSetter feeds it a target's position.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    /// <summary>A path request and, once calculated, its points.</summary>
    public abstract class Path
    {
        internal OnPathDelegate callback;
        internal bool calculated;

        public List<Vector3> vectorPath = new List<Vector3>();

        internal abstract void Calculate();
    }

    /// <summary>A path from one point to another.</summary>
    public class ABPath : Path
    {
        public Vector3 startPoint;
        public Vector3 endPoint;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null) =>
            new ABPath { startPoint = start, endPoint = end, callback = callback };

        internal override void Calculate()
        {
            vectorPath = new List<Vector3> { startPoint, endPoint };
        }
    }

    /// <summary>The component that asks for paths on behalf of a character.</summary>
    public class Seeker : MonoBehaviour
    {
    }

    public abstract class AIBase : MonoBehaviour
    {
        bool hasDestination;
        Vector3 target;

        public float maxSpeed = 1f;
        public float endReachedDistance = 0.2f;
        public bool canMove = true;

        /// <summary>Where to go; until it is set the agent stays where it is.</summary>
        public Vector3 destination
        {
            get => target;
            set { target = value; hasDestination = true; }
        }

        public bool reachedEndOfPath => hasDestination && Distance2D(transform.position, target) <= endReachedDistance;

        static float Distance2D(Vector3 a, Vector3 b) => Vector2.Distance(new Vector2(a.x, a.y), new Vector2(b.x, b.y));

        protected virtual void Update()
        {
            if (!canMove || !hasDestination || reachedEndOfPath) return;
            var position = transform.position;
            var goal = new Vector3(target.x, target.y, position.z);
            transform.position = Vector3.MoveTowards(position, goal, maxSpeed * Time.deltaTime);
        }
    }

    /// <summary>Follows the straight-line path to its destination.</summary>
    public class AIPath : AIBase
    {
    }

    /// <summary>Sets the agent's destination to the target's position every frame.</summary>
    public class AIDestinationSetter : MonoBehaviour
    {
        AIBase ai;

        public Transform target;

        void OnEnable() => ai = GetComponent<AIBase>();

        void Update()
        {
            if (target != null && ai != null) ai.destination = target.position;
        }
    }
}

/// <summary>The pathfinding system: paths are worked out as soon as they are started.</summary>
public class AstarPath : MonoBehaviour
{
    public static void StartPath(Pathfinding.Path path)
    {
        if (path.calculated) return;
        path.Calculate();
        path.calculated = true;
        path.callback?.Invoke(path);
    }

    /// <summary>Paths are never pending here, so there is nothing to wait for.</summary>
    public static void BlockUntilCalculated(Pathfinding.Path path)
    {
        if (!path.calculated) StartPath(path);
    }
}
