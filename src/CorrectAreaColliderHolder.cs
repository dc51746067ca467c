/*
 * Holds a collider whose bounding box marks an area and tests whether points fall inside it. With
 * useChildren set, Awake fills collidersToDisable with the child colliders, not counting its own.
 */
using System.Collections.Generic;
using UnityEngine;

public class CorrectAreaColliderHolder : MonoBehaviour
{
    Collider2D thisCollider;
    public List<Collider2D> collidersToDisable;
    public bool useChildren = true;

    private void Awake() {
        thisCollider = GetComponent<Collider2D>();
        if (useChildren) {
            collidersToDisable = new List<Collider2D>(GetComponentsInChildren<Collider2D>());
            collidersToDisable.Remove(thisCollider);
        }
    }

    internal bool Contains(Vector2 position) {
        // Returns false when there is no collider. Points exactly on the box boundary count as
        // outside.
        return thisCollider && Contains(thisCollider.bounds, position);
    }

    bool Contains(Bounds bounds, Vector2 position) {
        if (position.x > bounds.min.x && position.x < bounds.max.x &&
            position.y > bounds.min.y && position.y < bounds.max.y) {
            return true;
        }
        return false;
    }
}
