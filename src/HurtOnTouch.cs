/*
 * On a solid collision with the player, calls the player's life Damage with this object's amount,
 * Parryable flag and DamageType, and the normalized direction from this object to the player.
 */
using Lean.Touch;
using UnityEngine;

public class HurtOnTouch : MonoBehaviour
{
    public bool Parryable;
    public DamageType DamageType;
    public float Damage = 0.5f;
    private void OnCollisionEnter2D(Collision2D collision)
    {
        var player = Utils.PlayerFromCollision(collision.collider);
        if(player == null)
        {
            return;
        }

        Vector2 dir = (player.transform.position - transform.position);
        player.life.Damage(Damage, dir.normalized, Parryable, true, DamageType);
    }
}
