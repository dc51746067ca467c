/*
 * Moves a 2D rigidbody at constant speed along one of four diagonals and bounces off what it
 * touches. Start turns initialDirection into a unit vector, and FixedTick steps the body along it
 * unless paused. The collision callbacks flip whichever axis points into the contact surface.
 */
using Newtonsoft.Json.Bson;
using System.Xml.Serialization;
using UnityEngine;


public class DiagonalMover : TickOnlyFixed
{
    /// <summary>
    /// These are normalised so that speed is distance per second along the diagonal, not per axis.
    /// </summary>
    private static readonly Vector2 upperLeft = new Vector2(-1f, 1f).normalized;
    private static readonly Vector2 lowerLeft = new Vector2(-1f, -1f).normalized;
    private static readonly Vector2 upperRight = new Vector2(1f, 1f).normalized;
    private static readonly Vector2 lowerRight = new Vector2(1f, -1f).normalized;

    [SerializeField]
    private Vector2 direction;

    public enum Direction
    {
        Random = -1,
        UpperRight = 1 << 0,
        LowerRight = 1 << 1,
        LowerLeft = 1 << 2,
        UpperLeft = 1 << 3,
    }

    public Direction initialDirection = Direction.Random;
    public float speed = 1.0f;
    public bool changeDirectionOnCollision = true;
    public float bounceTreshold = 0.05f;
    private readonly ContactPoint2D[] contactsArray = new ContactPoint2D[4];
    private const int contactsArraySize = 4;
    
    private Rigidbody2D body;

    private bool isPaused = false;

    void Start()
    {
        body = GetComponent<Rigidbody2D>();
        direction = DirectionToVector2(initialDirection);
    }

    /// <summary>
    /// Each fixed step advances by direction times speed times fixedDeltaTime. Pause and Resume
    /// gate this step without changing the direction.
    /// </summary>
    protected override void FixedTick()
    {
        if (isPaused) return;
        body.MovePosition(body.position + direction * speed * Time.fixedDeltaTime);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (changeDirectionOnCollision)
        {
            ChangeDirectionBasedOnSingleCollision(collision);
        }
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (changeDirectionOnCollision)
        {
            ChangeDirectionBasedOnSingleCollision(collision);
        }
    }

    public void Pause() { isPaused = true; }
    public void Resume() { isPaused = false; }

    private void ChangeDirection(DiagonalMover.Direction direction)
    {
        this.direction = DirectionToVector2(direction);
    }

    private void ChangeDirectionBasedOnSingleCollision(Collision2D collision)
    {
        // Only the first contact is used. Normal components smaller than bounceTreshold are
        // zeroed, so near-flat contacts do not flip an axis.
        ContactPoint2D contact = collision.GetContact(0);
        var normal = contact.normal;

        float normalX = Mathf.Abs(normal.x) < bounceTreshold ? 0 : normal.x;
        float normalY = Mathf.Abs(normal.y) < bounceTreshold ? 0 : normal.y;

        float dotX = normalX * direction.x;
        float dotY = normalY * direction.y;

        // A negative product means the body is moving into the surface. For example, moving
        // (0.707, -0.707) onto a floor with normal (0, 1) gives dotY of -0.707, which is below
        // -0.05, so y flips to 0.707 and x is untouched.
        if (dotX < -bounceTreshold)
        {
            direction.x *= -1;

        }

        if (dotY < -bounceTreshold)
        {
            direction.y *= -1;
        }



    }

    private Vector2 DirectionToVector2(Direction direction)
    {
        switch (direction)
        {
            case Direction.LowerLeft:
                return lowerLeft;
            case Direction.LowerRight:
                return lowerRight;
            case Direction.UpperLeft:
                return upperLeft;
            case Direction.UpperRight:
                return upperRight;
            case Direction.Random:
            default:
                // Random.Range with ints excludes the upper bound, so this yields 1, 2, 4 or 8,
                // one of the four named directions. Any unlisted value also lands here.
                Direction newDir = (Direction)(1 << Random.Range(0, contactsArraySize));
                return DirectionToVector2(newDir);
        }
    }

}
