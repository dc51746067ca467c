using UnityEngine;
using Pathfinding;

/// <summary>
/// This is a type of monster that wants to reachs its target without any distance restriction polling 
/// </summary>
[RequireComponent(typeof(LavaPuddingActor))]
[RequireComponent(typeof(GridElement))]
public class LavaPuddingTurneable : ITurneable
{
    public float moveDuration = 0.3f;

    public Transform target;
    public float distanceToTarget = 5;

    public Pathfinding.Seeker seeker;

    public int restEveryXturns = -1;

    //This should be a component or someway to solidify/desolidify whatever i'm controlling
    //In this case it should be assigned automatically
    private LavaPuddingActor actor;

    //This component is needed for movement logic. Maybe wrap it into some more high level component
    private GridElement gridElement;

    //This is bit hacky, should not be there
    public int restCount;
    
    void Awake()
    {
        actor = GetComponent<LavaPuddingActor>();
        gridElement = GetComponent<GridElement>();
    }

    Vector2Int EvaluateAstarPathSync()
    {
        // Runs the A* query synchronously; BlockUntilCalculated stalls the frame until the path is
        // ready.
        Pathfinding.ABPath path = Pathfinding.ABPath.Construct(transform.position, target.position, null);
        AstarPath.StartPath(path);
        AstarPath.BlockUntilCalculated(path);

        // With fewer than two points there is no next waypoint, so the pudding stays put.
        if (path.vectorPath.Count < 2)
        {
            return gridElement.GetPosition();
        }

        var dir = (Vector2)(path.vectorPath[1] - transform.position).normalized;
        // Snaps to one grid step along the dominant axis; ties favour the vertical axis.
        Vector2Int intDir = Mathf.Abs(dir.x) > Mathf.Abs(dir.y) ? new Vector2Int(Utils.NaturalCeil(dir.x), 0) : new Vector2Int(0, Utils.NaturalCeil(dir.y));
        return gridElement.GetPosition() + intDir;
    }

    /// <summary>
    /// restCount cycles 0 to N-1; with N of 3 it rests every third turn. Zero or negative N never
    /// rests. Tells whether the coming turn rests, keeping its count only when increaseCount.
    /// </summary>
    bool ShouldRest(bool increaseCount)
    {
        if(restEveryXturns > 0)
        {
            int count = (restCount + 1) % restEveryXturns;
            if (increaseCount)
            {
                restCount = count;
            }
            if (count == 0)
            {
                return true;
            }
        }
        return false;
    }

    public Vector2Int NextTurnProjectionPosition()
    {
        var currentPos = gridElement.GetPosition();
        var nextPos = currentPos;

        // No move while solid or while the player is off layer -1.
        if (actor.isSolid() || !Globals.Player.OnLayer(-1))
        {
            return nextPos;
        }

        if (actor.followPath)
        {
            // Passes false so projecting does not advance the rest counter; only NextTurn does.
            if(!ShouldRest(false))
            { 
                Vector2 nextNodePos = actor.followPath.currentNode.nextNode.transform.position;
                nextPos = gridElement.grid.inGrid(nextNodePos, gridElement.pivotOffset);
            }
        }
        else if (seeker && TargetInArea())
        {
            if (!ShouldRest(false))
            {
                nextPos = EvaluateAstarPathSync();
            }
        }

        // The projection is only used if that grid cell can be entered from the current one.
        if (gridElement.grid.IsWalkable(nextPos, currentPos, true, false, gridElement))
        {
            return nextPos;
        }
        return currentPos;
    }

    override public void NextTurn()
    {
        if (actor.isSolid())
        {
            return;
        }

        // Projected before the count advances, as ProjectNextTurn does, so both agree.
        var nextPos = NextTurnProjectionPosition();

        // Counted before the early return below, so rest turns advance even when no move results.
        bool shouldRest = ShouldRest(true);
        if (nextPos == gridElement.GetPosition())
        {
            return;
        }

        // Path followers move by unpausing their path, not by a grid move.
        if (actor.followPath)
        {
            if (!shouldRest)
            {
                actor.followPath.isPaused = false;
            }
        }
        else
        {
            gridElement.MoveTo(nextPos, moveDuration);
        }
    }

    override public void ProjectNextTurn()
    {
        nextTurnProjection = NextTurnProjectionPosition();
    }

    bool TargetInArea()
    {
        return Vector2.Distance(transform.position, target.position) <= distanceToTarget; 
    }

    private void OnDrawGizmosSelected()
    {
        if(TargetInArea())
        {
            Gizmos.color = Color.red;
        }
        else
        {
            Gizmos.color = Color.green;
        }

        DrawGizmo.Circle(transform.position, distanceToTarget, false);
    }
}
