/*
 * Met while the given collider touches the player's collider.
 */
using UnityEngine;

public class InColliderTransition : BaseTransition
{
    public Collider2D collider2D;

    public override bool isMet()
    {
        return collider2D.IsTouching(Globals.PlayerCollider);
    }
}
