/*
 * Lets the player grab and drag this object. While the player touches it and looks at it, Link
 * makes the object a child of the player, makes its body kinematic, adds it to the player's
 * movable list and places a copy of its collider on the player. Unlink undoes each of these steps.
 * Update compares the position with the previous frame's to start or stop the looping drag sound.
 * A Fallable on the same object, if there is one, drives the falling hooks, which unlink the
 * object and block relinking until OnResetted runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityToolbag;

public class PixelMovable : MonoBehaviour, IFallableListener
{
	public Collider2D collider;
	[SerializeField]
	private bool playerShouldLookTowardCenterToMoveThis = true;

	public bool PlayerShouldLookTowardCenterToMoveThis { get => playerShouldLookTowardCenterToMoveThis; }

	public float speed = 0.1f;
	public float minDistance = 1f;

	/// <summary>
	/// Layer restored on the object when Unlink runs.
	/// </summary>
	[Layer]
	public int MovableLayer = 10;
	/// <summary>
	/// Layer given to both the object and its collider copy while linked.
	/// </summary>
	[Layer]
	public int MovableNotPlayerLayer = 25;
	
	Rigidbody2D body;
	/// <summary>
	/// Cleared from the start of a fall until OnResetted, so Link does nothing in between.
	/// </summary>
	bool linkable = true;
	/// <summary>
	/// A value of zero means no earlier frame was recorded, and Update then treats the object as
	/// not moving.
	/// </summary>
	Vector3 lastPosition = Vector3.zero;
	/// <summary>
	/// Saved by Link so that Unlink can put the object back under its old parent.
	/// </summary>
	Transform previousParent;
	[Header("Indicator")]
	public SpriteRenderer indicator;
	[Header("Sounds")]
	public AudioClip clipWhileMove;
	public AudioClip clipWhileStop;

	[Header("Resetter")]
	public Resetter resetter;

	void Start()
	{
		loopingPlayer = GetComponent<LoopingSoundPlayer>();
		collider = GetComponent<Collider2D>();
		body = GetComponent<Rigidbody2D>();
		if (collider == null)
		{
			Debug.LogWarning("The BOX Collider is null. If you are using another type of Collider2D, implement it in 'Link()'");
		}
		var fallable = GetComponent<Fallable>();
		// Without a Fallable component, no listener is registered here.
		fallable?.AddListener(this);
	}

	bool isLinked = false;
	private Bounds playerBounds;

	void PlayDragSound()
	{
		loopingPlayer?.PlayLoopedClip(clipWhileMove);
		
	}

	void StopDragSound()
	{
		loopingPlayer?.StopLoopedClip(clipWhileStop);
	}

	private void OnCollisionStay2D(Collision2D other)
	{
		// Runs on every frame of contact. Link is only tried when the contact is the player and
		// the current player is looking at this object's own collider.
		var player = other.getPlayer();
		if (!player)
			return;
		PlayerMainController currentPlayer = Globals.Player;
		var go = this.gameObject;
		var localVisibleColliders = new List<Collider2D>() { collider };
		if (currentPlayer.isLookingAt(go, localVisibleColliders, this.PlayerShouldLookTowardCenterToMoveThis))
		{
			Link(player);
		}
	}

	void Update()
	{
		// The drag sound plays only while linked and after moving more than 0.01 since the last
		// frame. Because a zero lastPosition blocks it, the first frame after start never plays
		// the sound.
		if (this.isLinked && lastPosition != Vector3.zero && !lastPosition.NearEnough(transform.position, delta: 0.01f))
		{
			PlayDragSound();
		}
        else
		{
			StopDragSound();
		}
		// Stored after the check, so the next frame compares against this frame's position.
		lastPosition = transform.position;
	}

	GameObject cloneColliderOnPlayer;

    private LoopingSoundPlayer loopingPlayer;

    void Link(PlayerMainController player)
	{
		if (!this.linkable)
			return;
		// Repeated calls from OnCollisionStay2D while the object is already carried return here.
		if (transform.parent == player.transform)
			return;

		previousParent = transform.parent;
		transform.parent = player.transform;
		// A kinematic body with zero velocity is no longer pushed by physics while it follows the
		// player as a child.
		body.bodyType = RigidbodyType2D.Kinematic;
		body.velocity = Vector2.zero;
		transform.localPosition = transform.localPosition.Snap();
		if(player.gameObject.GetComponent<CompositeCollider2D>() == null)
        {
			player.gameObject.AddComponent<CompositeCollider2D>();
        }
		// The copy is a child of the player, placed at this object's position, and takes its
		// offset and its box size or circle radius. Other collider types leave the copy without a
		// collider. Unlink destroys the copy.
		cloneColliderOnPlayer = new GameObject();
		cloneColliderOnPlayer.transform.parent = player.transform;
		cloneColliderOnPlayer.transform.position = this.transform.position;
		cloneColliderOnPlayer.layer = MovableNotPlayerLayer;
		if (collider is BoxCollider2D)
		{
			var collider = cloneColliderOnPlayer.AddComponent<BoxCollider2D>();
			collider.offset = this.collider.offset;
            collider.size = (this.collider as BoxCollider2D).size;
		}
		else if (collider is CircleCollider2D)
        {
            var collider = cloneColliderOnPlayer.AddComponent<CircleCollider2D>();
            collider.offset = this.collider.offset;
			collider.radius = (this.collider as CircleCollider2D).radius;
        }
		gameObject.layer = MovableNotPlayerLayer;
		Globals.Player.move.RegisterMovable(this);
		isLinked = true;
		resetter?.SetDidResettablesChangeVar(true);
		if (indicator)
			indicator.enabled = true;
		Logger.Log("Pixel-moved: " + gameObject.name);
	}

    public void Unlink(PlayerMainController player)
    {
        // Does nothing unless the object is currently parented to this player, so calling it on an
        // object that is not carried is harmless.
        if (transform.parent != player.transform)
            return;

		// Velocity is zeroed both before and after the switch to Dynamic, so the dropped object
		// starts at rest.
		body.velocity = Vector2.zero;
		transform.parent = previousParent;
		previousParent = null;
		body.bodyType = RigidbodyType2D.Dynamic;
		body.velocity = Vector2.zero;
		Destroy(cloneColliderOnPlayer);
		gameObject.layer = MovableLayer;
		Globals.Player.move.DeregisterMovable(this);
		StopDragSound();
		isLinked = false;
		if (indicator)
			indicator.enabled = false;
	}

	public void MoveBy(Vector2 offset)
	{
		// The offset is added to the current transform position, and the body is moved there
		// through physics.
		body.MovePosition(transform.position + offset.AsV3());
	}

	public void OnStartFalling()
	{
		// Cleared before unlinking, so contact with the player during the fall cannot link the
		// object again.
		this.linkable = false;
		Unlink(Globals.Player);
	}

	public void OnFinishedFalling()
	{
		body.velocity = Vector2.zero;
	}

	public void OnResetted()
	{
		linkable = true;
	}
}
