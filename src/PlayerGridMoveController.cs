/*
 * Moves the player tile by tile on a TileGrid while grid movement is on. The grid chooses one of
 * two modes: Rogue steps one tile per held input, and Jumpie moves a selection with input and
 * jumps to it on the action key. Every move goes through MoveTo, which records the start tile,
 * checks walkability and advances the optional turn manager. Next comes ForceMove, which walks or
 * jumps and reports to OnMoveFinished. SetGridMovement hands control back and forth between this
 * component and the free move controller.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(GridElement))]
public class PlayerGridMoveController : MonoBehaviour {
    public RogueLikeTurnManager turnManager;
    public Transform respawnPoint;
    public float selectionChangeWait = .3f;
    /// <summary>
    /// A value of -1 means the next input changes the selection at once. A positive value is the
    /// number of seconds left before the next change.
    /// </summary>
    private float selectionChangeCounter = -1f;

    private PlayerMainController player;
    private PlayerMoveController move;
    private PlayerClickController click;
    private Jumper playerJumper;
    private GridElement gridElement;
    private Collider2D collider;
    /// <summary>
    /// Set by ForceMove and cleared in OnMoveFinished. While it is set, Update starts no new move.
    /// </summary>
    private bool isMoving = false;

    public bool isGridMovement;
    /// <summary>
    /// Recorded on every MoveTo attempt, including refused ones.
    /// </summary>
    internal Vector2Int previousPosition;

    private TileGrid GetGrid()
    {
        return gridElement.grid;
    }
    private GridMoveType GetGridMoveType()
    {
        return gridElement.grid.moveType;
    }
    public void SetGrid(TileGrid grid)
    {
        gridElement.grid = grid;
    }

    void Start () {
        player = GetComponent<PlayerMainController>();
        move = GetComponent<PlayerMoveController>();
        click = GetComponent<PlayerClickController>();
        gridElement = GetComponent<GridElement>();
        collider = GetComponent<Collider2D>();
        playerJumper = Globals.Player.jumper;
    }

    public void SetGridMovement(bool value, bool triggerizeCollider)
    {
        var previousValue = isGridMovement;
        isGridMovement = value;
        // Free movement is turned off exactly while grid movement is on.
        move.AllowMovement = !value;
        if (triggerizeCollider)
            collider.isTrigger = value;
        // Only the switch from off to on snaps the player to the nearest tile. If no tile is
        // found, the player stays where it is.
        if(previousValue == false && value == true)
        {
            var nearestPosition = GetGrid().Nearest9TileInGrid(GetCurrentPostion());
            if (nearestPosition != null)
            {
                MoveTo(nearestPosition.Value, jump: false);
            }
        }
    }

    public void MoveBy(Vector2 input, Vector2 playerOffset)
    {
        var nextGridPosition = GetNextGridPosition(input);
        MoveTo(nextGridPosition, playerOffset, false);
    }



    public Vector2Int GetNextGridPosition(Vector2 input)
    {
        // Horizontal wins over vertical, so a step is never diagonal. If NaturalCeil gives (1,1),
        // the increase becomes (1,0), while (0,-1) is kept as it is.
        var increase = input.NaturalCeil();
        increase = new Vector2Int(increase.x, increase.x == 0 ? increase.y : 0);
        return GetCurrentPostion() + increase;
    }

    private Vector2Int GetCurrentPostion()
    {
           return GetGrid().inGrid(transform.position, gridElement.pivotOffset);
    }

    public void MoveTo(Vector2Int nextGridPosition, bool jump = false)
    {
        MoveTo(nextGridPosition, Vector2.zero, false, jump);
    }

    public void MoveTo(Vector2Int nextGridPosition, Vector2 realOffset, bool allowOvershoot, bool jump = false)
    {
        var currentGridPositions = GetCurrentPostion();

        previousPosition = currentGridPositions;
        // The turn is projected before the walkability check, even when the move is then refused.
        // NextTurn runs only after a successful move.
        if (turnManager)
        {
            turnManager.ProjectNextTurn();
        }

        var canMove = GetGrid().IsWalkable(nextGridPosition, currentGridPositions, true, false, gridElement);

        if (canMove)
        {
            ForceMove(nextGridPosition, realOffset, allowOvershoot, jump, callback: OnMoveFinished);
            if (turnManager)
            {
                turnManager.NextTurn();
            }
        }
        else
        {
            // A refused move still turns the player to face the blocked tile.
            move.SetFacing(nextGridPosition - currentGridPositions, false);
        }
    }

    public void ForceMove(Vector2Int nextGridPosition, Vector2 realOffset, bool allowOvershoot, bool jump=false, System.Action<bool> callback = null)
    {
        isMoving = true;
        // The target is the tile's world point plus realOffset, such as the playerOffset of the
        // element on that tile.
        Vector2 realPosition = GetGrid().realWorld(nextGridPosition, gridElement.pivotOffset) + realOffset;
        if (!jump)
        {
            new PlayerMoveController.ArtificialMoveBuilder().
                SetTargetPoint(realPosition).
                SetSpeed(GetGrid().forceMovePlayerSpeed).
                SetInfluence(2, 0.5f).
                SetMoveFreedom(GetGrid().moveFreedom).
                SetConstraints(GetGrid().GetBounds()).
                SetAllowOvershoot(allowOvershoot).
                SetCallback(callback).
                Move();
        }
        else
        {
            // The jump clears the jump grid's indicators first, and the callback is passed on
            // through defaultParams.
            GetGrid().GetJumpieGrid().ClearIndicators();
            // angle is 180, a half turn during the jump.
            playerJumper.Jump(realPosition, callback.defaultParams(false), 360 / 2);
        }
    }

    internal void ExitGrid()
    {
        // Restores free movement, a non-trigger collider and speaking, and deactivates the sand
        // animation if there is one.
        SetGridMovement(false, true);
        Globals.Player.SetCanSpeak(true);
        Globals.Player.GetComponent<SandAnimationController>()?.Activate(false);
    }

    private void OnMoveFinished(bool canceled)
    {
        // Cleared even when the move was canceled. Only a completed move notifies the element on
        // the landing tile.
        isMoving = false;
        if(!canceled)
        {
            var position = GetCurrentPostion();
            var nextGridElement = GetGrid().GetElementAt(position);
            nextGridElement?.OnMoveFinished(gameObject);
        }
    }

    public void Respawn()
    {
        Respawn(0, null);
    }
    public void Respawn(float damage, System.Action callback)
    {
        SetGridMovement(false, true);
        var life = Globals.Player.life;
        // A damage of zero skips the hit and only respawns.
        if (damage!=0)
        {
            life.Damage(damage, Vector2.zero, false, false, DamageType.Blunt);
        }
        // When the damage leaves zero life, no faint or teleport happens here and the callback is
        // not called.
        if (!life.current.isZero())
        {
            life.ImpactAndFaint(respawnPoint.position, false, callback);
        }
    }

    public void SetRespawnPoint(Transform t)
    {
        respawnPoint = t;
    }

    void Update () {

        if (!isGridMovement)
        {
            return;
        }
        // Grid move types other than Rogue and Jumpie do nothing each frame.
        switch (GetGridMoveType())
        {
            case GridMoveType.Rogue: { RogueUpdate(); break; }
            case GridMoveType.Jumpie: { JumpieUpdate(); break; }
        }
    }

    private void JumpieUpdate()
    {
        if (isMoving)
        {
            return;
        }
        // Holding the action key keeps isActionKeyDown true, but isMoving blocks repeat jumps
        // until the jump finishes.
        if (click.isActionKeyDown())
        {
            MoveTo(GetGrid().GetJumpieGrid().GetSelection(), true);
            return;
        }
        var input = move.GetCurrentInput();
        // Letting go of the input resets the counter, so the next push changes the selection
        // immediately.
        if (input.isZero(delta: 0.1f))
        {
            selectionChangeCounter = -1;
            return;
        }
        // Held input changes the selection once, then counts down. With a wait of 0.3, the counter
        // goes from 0.3 to at most 0, is set to -1, and the next frame changes the selection
        // again, so holding repeats roughly every 0.3 seconds.
        if (selectionChangeCounter <= 0)
        {
            selectionChangeCounter = selectionChangeWait;
            GetGrid().GetJumpieGrid().ChangeSelection(input.NaturalCeil());
        }
        else
        {
            selectionChangeCounter -= Time.deltaTime;
            if (selectionChangeCounter <= 0)
            {
                selectionChangeCounter = -1;
            }
        }

    }

    private void RogueUpdate()
    {
        var input = move.GetCurrentInput();
        if (!isMoving && !input.isZero(delta: 0.1f))
        {
            var nextGridPosition = GetNextGridPosition(input);
            var nextGridElement = GetGrid().GetElementAt(nextGridPosition);
            // The offset of the element on the target tile is added to the player's final position
            // on that tile.
            var playerOffset = nextGridElement != null ? nextGridElement.playerOffset : Vector2.zero;
            MoveBy(input, playerOffset);
        }
    }

}
