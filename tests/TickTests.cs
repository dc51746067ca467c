/*
 * Checks that time-driven components follow TickUpdate.pause: a Repeater's waits and a Bullet's
 * flight stop while paused and pick up again afterward, and the bullet's trail is held for the
 * pause.
 */
using UnityEngine;
using UnityEngine.Events;
using Xunit;

/// <summary>Ticks run each frame and stop while TickUpdate.pause is set.</summary>
public class TickTests : GameTest
{
    [Fact]
    public void RepeaterFiresOnItsWaitsAndHoldsWhilePaused()
    {
        int fired = 0;
        var repeater = new GameObject("Repeater").AddComponent<Repeater>();
        var action = new UnityEvent();
        action.AddListener(() => fired++);
        // With a 0.5 s wait, 21 frames of 0.05 s reach 0.5 s and 1.0 s, so the action fires twice.
        repeater.Setup(action, true, 0.5f);
        repeater.locked = false;

        EngineLoop.Run(1.05f, 0.05f);
        Assert.Equal(2, fired);

        TickUpdate.pause = true;
        EngineLoop.Run(2f, 0.05f);
        Assert.Equal(2, fired);

        TickUpdate.pause = false;
        // The paused 2 s add nothing to the wait: only 0.5 s more brings the third firing.
        EngineLoop.Run(0.5f, 0.05f);
        Assert.Equal(3, fired);
    }

    [Fact]
    public void BulletsFlyOnFixedTicksAndFreezeWithTheirTrailWhilePaused()
    {
        Bullet bullet = null;
        EngineLoop.BuildScene(() =>
        {
            Host.Scenes.BuildGameScene(Host.Scenes.Data("Desert"), Vector2.zero);
            var go = new GameObject("Bullet", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(TrailRenderer), typeof(DamageOnTrigger));
            go.transform.position = new Vector2(0, 10);
            bullet = go.AddComponent<Bullet>();
            bullet.deltaTimeCorrection = true;
            bullet.dragDown = Vector3.zero;
        });
        EngineLoop.Step(0.1f);
        bullet.Shoot(Vector3.right, 2f, 5f);
        EngineLoop.Run(1f, 0.1f);
        // Reaching x 2 after 1 s, and x 3 after another 0.5 s, means 2 units a second, with the
        // paused second adding no distance.
        Assert.Equal(2f, bullet.transform.position.x, 2);

        TickUpdate.pause = true;
        var trail = bullet.GetComponent<TrailRenderer>();
        // Pausing sets the trail time to infinity so the trail holds; unpausing restores 0.3
        // before any frame runs.
        Assert.Equal(float.PositiveInfinity, trail.time);
        EngineLoop.Run(1f, 0.1f);
        Assert.Equal(2f, bullet.transform.position.x, 2);

        TickUpdate.pause = false;
        Assert.Equal(0.3f, trail.time);
        EngineLoop.Run(0.5f, 0.1f);
        Assert.Equal(3f, bullet.transform.position.x, 2);
    }
}
