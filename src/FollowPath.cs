using UnityEngine;

/// <summary>
/// Walks a chain of PathNodes, one leg per node: each leg takes the node's duration, shaped by its
/// curve, and turns towards its targetRotation. On reaching a node it fires the node's animator
/// trigger, applies its sorting order and waits there waitHere seconds. A null nextNode ends the
/// walk.
/// </summary>
public class FollowPath : TickUpdate
{
    public PathNode startNode;
    [Tooltip("Turn-based followers: every node reached pauses the path until it is unpaused again.")]
    public bool pauseOnEachNode;
    public bool isPaused;

    /// <summary>
    /// The last node reached; the follower is on its way to currentNode.nextNode.
    /// </summary>
    [HideInInspector]
    public PathNode currentNode;

    private Animator animator;
    private SpriteRenderer spriteRenderer;
    private float waitTimer;
    private float legT = -1;
    private Vector3 legStart;
    private Quaternion legStartRotation;

    protected override void Awake()
    {
        base.Awake();
        animator = GetComponent<Animator>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (currentNode == null)
        {
            currentNode = startNode;
        }
        if (currentNode != null)
        {
            waitTimer = currentNode.waitHere;
        }
    }

    public void Pause()
    {
        isPaused = true;
    }

    public void Resume()
    {
        isPaused = false;
    }

    protected override void Tick()
    {
        if (isPaused || currentNode == null || currentNode.nextNode == null)
            return;

        if (waitTimer > 0)
        {
            waitTimer -= Time.deltaTime;
            return;
        }

        // A leg starts from wherever the follower stands, so it need not begin on a node.
        if (legT < 0)
        {
            legT = 0;
            legStart = transform.position;
            legStartRotation = transform.rotation;
        }

        legT = currentNode.duration > 0 ? Mathf.Min(1, legT + Time.deltaTime / currentNode.duration) : 1;
        Vector3 legEnd = currentNode.nextNode.transform.position;
        transform.position = legStart + (legEnd - legStart) * currentNode.curve.Evaluate(legT);
        transform.rotation = Quaternion.Slerp(legStartRotation, Quaternion.Euler(currentNode.targetRotation), legT);

        if (legT >= 1)
        {
            legT = -1;
            transform.position = legEnd;
            Reach(currentNode.nextNode);
        }
    }

    private void Reach(PathNode node)
    {
        currentNode = node;
        waitTimer = node.waitHere;
        if (animator && !string.IsNullOrEmpty(node.triggerAnimation))
        {
            animator.SetTrigger(node.triggerAnimation);
        }
        if (spriteRenderer && node.overrideSortingOrder)
        {
            spriteRenderer.sortingOrder = node.sortingOrder;
        }
        if (pauseOnEachNode)
        {
            isPaused = true;
        }
    }
}
