/*
 * Holds a lava pudding actor and a component reference, and calls isPlayer on each 2D collider
 * that enters or leaves its trigger.
 */
using UnityEngine;
using Pathfinding;

public class LavaPuddingFollowArea : MonoBehaviour
{
    public LavaPuddingActor lavaPudding;
    public MonoBehaviour componentToDeactivate;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        collision.isPlayer();
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        collision.isPlayer();
    }
}
