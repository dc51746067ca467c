/*
 * Direction helpers plus a sand tile that registers in its parent TileGrid, animates from the
 * shared SandPalette frame and carries the player along its flow. When the player finishes a move
 * onto a flowing tile, the tile queues a move to the neighbouring cell in mainDirection. The next
 * tile's OnMoveFinished continues the chain until a still tile lets the player speak again. Hole
 * tiles block walking until a rock finishes a move onto them. Hole state, directions and
 * walkability are saved and loaded.
 */
using System;
using UnityEngine;

internal static class DirectionMethods
{
    /// <summary>
    /// None maps to down, like the other unlisted values.
    /// </summary>
    public static Vector2 ToVector2(this Direction direction)
    {
        switch (direction)
        {
            case Direction.Left:
                return Vector2.left;
            case Direction.Right:
                return Vector2.right;
            case Direction.Up:
                return Vector2.up;
            case Direction.Down:
                return Vector2.down;
            default:
                return Vector2.down;
        }
    }

    public static int MapTo(this Direction direction, int up, int down, int right, int left, int _default)
    {
        switch (direction)
        {
            case Direction.Left:
                return left;
            case Direction.Right:
                return right;
            case Direction.Up:
                return up;
            case Direction.Down:
                return down;
            default:
                return _default;
        }
    }

    /// <summary>
    /// Returns the axis nearest the normalized vector, with ties going to Up, then Down, Left,
    /// Right; (1,1) gives Up. A zero vector gives None.
    /// </summary>
    public static Direction fromVector(Vector2 vector)
    {
        if (vector.isZero())
        {
            return Direction.None;
        }
        vector = vector.normalized;

        float distToUp = Vector2.Distance(vector, Vector2.up);
        float distToDown = Vector2.Distance(vector, Vector2.down);
        float distToLeft = Vector2.Distance(vector, Vector2.left);
        float distToRight = Vector2.Distance(vector, Vector2.right);

        float distance = Mathf.Min(distToUp, distToDown, distToLeft, distToRight);

        if (distToUp == distance)
        {
            return Direction.Up;
        }
        if (distToDown == distance)
        {
            return Direction.Down;
        }
        if (distToLeft == distance)
        {
            return Direction.Left;
        }
        if (distToRight == distance)
        {
            return Direction.Right;
        }
        return Direction.None;
    }

    public static Direction opposite(this Direction d)
    {
        switch (d)
        {
            case Direction.Left:
                return Direction.Right;
            case Direction.Right:
                return Direction.Left;
            case Direction.Down:
                return Direction.Up;
            case Direction.Up:
                return Direction.Down;
            default:
                return Direction.None;
        }
    }
}

public class SandTileController : MonoBehaviour, OnMoveFinishedDelegate, ISaveable
{
    public Direction startDirection = Direction.None;
    public Direction mainDirection = Direction.Down;
    public MoveFreedom moveFreedom = MoveFreedom.Parallel;

    [TooltipAttribute("If this is true, any other options is ignored")]
    public bool isHole = false;
    public bool startFromNil = false;
    public bool endsToNil = false;
    [Header("Colliders")]
    public bool leftCollider;
    public bool topCollider;
    public bool bottomCollider;
    public bool rightCollider;
    private Rigidbody2D playerBody;
    private GridElement gridElement;
    private TileGrid tileGrid;
    private Sprite[] clip;
    private SpriteRenderer spriteRenderer;
    private Vector2 centerOffset = new Vector2(0, -0.5f);
    private SandAnimationController sandAnimationController;
    private int previousSpriteIndex;

    public static int playerTouchingTiles;
    public static Vector2 lastDirection;
    bool animationEnabled = true;
    static bool onWhirpool;

    private bool isMoving()
    {
        return mainDirection != Direction.None && !isHole;
    }

    /// <summary>
    /// Only a newly added element is configured here; an existing one keeps its settings until
    /// UpdateGridElement runs.
    /// </summary>
    private GridElement GetOrCreateGridElement()
    {
        GridElement gridElement = GetComponent<GridElement>();
        if (gridElement == null)
        {
            gridElement = gameObject.AddComponent<GridElement>();
            UpdateGridElement();
        }
        return gridElement;
    }

    /// <summary>
    /// Holes block walking; flowing tiles offset the player 0.4 units down and route move
    /// completion to this controller.
    /// </summary>
    public void UpdateGridElement()
    {
        GridElement gridElement = GetComponent<GridElement>();
        if (gridElement != null)
        {
            gridElement.SetWalkabilityMap(!isHole ? GridElement.FREEWAY : GridElement.BLOCK);
            gridElement.moveDelegate = this;
            gridElement.playerOffset = (!isHole ? new Vector2(0, -.4f) : Vector2.zero);
        }
    }

    #region MONO
    /// <summary>
    /// Grid registration runs before the animation setup.
    /// </summary>
    public void Start()
    {
        playerBody = Globals.Player.body;
        spriteRenderer = GetComponent<SpriteRenderer>();
        this.InitGridVariables();
        if (spriteRenderer)
        {
            InitAnimation();
        }
        else
        {
            animationEnabled = false;
        }
    }

    private void InitSandController()
    {
        if (!sandAnimationController)
        {
            sandAnimationController = Globals.Player.GetComponent<SandAnimationController>();
        }
    }

    /// <summary>
    /// A hole keeps its renderer on, showing its current sprite, but does not animate.
    /// </summary>
    private void InitAnimation()
    {
        this.InitSandController();
        if (!isHole)
        {
            UpdateAnimation();
        }
        else
        {
            animationEnabled = false;
            spriteRenderer.enabled = true;
        }
    }

    private void InitGridVariables()
    {
        tileGrid = GetComponentInParent<TileGrid>();
        if (tileGrid != null)
        {
            gridElement = GetOrCreateGridElement();
            tileGrid.Add(gridElement);
            gridElement.grid = tileGrid;
        }
    }

    /// <summary>
    /// Writes the sprite only when the palette frame changed, so clip must have an entry at every
    /// palette index.
    /// </summary>
    private void FixedUpdate()
    {
        if (!animationEnabled)
            return;

        int spriteIndex = Globals.SandPalette.currentSpriteIndex;
        if (spriteIndex != previousSpriteIndex)
        {
            spriteRenderer.sprite = clip[spriteIndex];
        }
        previousSpriteIndex = spriteIndex;
    }
    #endregion

    public void UpdateAnimation()
    {
        // A hole stops animating while keeping its last sprite; so does a tile with no sprite renderer.
        animationEnabled = !isHole && spriteRenderer != null;
        clip = Globals.SandPalette.GetClip(startDirection, mainDirection, startFromNil, endsToNil);
    }

    #region TRIGGER

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!collision.isPlayer())
        {
            return;
        }

        SetGridMode();
    }

    /// <summary>
    /// Shows dust unless this is a hole, and switches the player onto this tile's grid.
    /// </summary>
    public void SetGridMode()
    {
        if (sandAnimationController != null)
        {
            sandAnimationController.Activate(!isHole);
        }

        Globals.Player.grid.SetGrid(tileGrid);
        Globals.Player.grid.SetGridMovement(true, true);
    }

    /// <summary>
    /// Fetches the controller first, because InitAnimation never runs for tiles without a
    /// SpriteRenderer.
    /// </summary>
    public void ManageDust()
    {
        InitSandController();
        sandAnimationController.Activate(!isHole);
    }

    #endregion

    /// <summary>
    /// For the player, a tile whose mainDirection is not None moves the player on to the next cell
    /// and mutes speech. Sound plays only if that next tile also flows. A rock that lands on this
    /// hole's own cell starts falling if it is Fallable, and the hole becomes walkable.
    /// </summary>
    public void OnMoveFinished(GameObject obj)
    {
        if (obj.isPlayer())
        {
            this.ManageDust();
            PlayerEvents.Instance().Move();
            if (mainDirection != Direction.None)
            {
                Vector2Int nextPosition = Globals.Player.grid.GetNextGridPosition(mainDirection.ToVector2());
                SandTileController nextTile = gridElement.grid.GetElementAt(nextPosition)?.GetComponent<SandTileController>();
                bool soundEnabled = nextTile != null && !(nextTile.mainDirection == Direction.None);
                Globals.Player.SetCanSpeak(false);
                Globals.Player.grid.MoveTo(nextPosition, gridElement.playerOffset, soundEnabled);
            }
            else
            {
                Globals.Player.SetCanSpeak(true);
            }
        }
        if (obj.CompareTag("Rock"))
        {
            if (this.isHole && gridElement.grid.getGridPositionOf(obj) == gridElement.GetPosition())
            {
                if (obj.GetComponent<Fallable>())
                {
                    obj.GetComponent<Fallable>().StartFall(gameObject);
                }
                gridElement.SetWalkabilityMap(GridElement.FREEWAY);
            }
        }
    }

    /// <summary>
    /// Walkability is restored as saved rather than derived from isHole, so a filled hole stays
    /// walkable after loading.
    /// </summary>
    public void LoadFromObject(object obj, string saveFileVersion)
    {
        SaveableSystem.SandTileControllerSaveStruct loadedData = SaveLoadComponents.CastLoadedObjectTo<SaveableSystem.SandTileControllerSaveStruct>(obj);

        isHole = loadedData.isHole;
        mainDirection = loadedData.mainDirection;
        startDirection = loadedData.startDirection;
        GridElement gridElement = GetOrCreateGridElement();
        gridElement.SetWalkabilityMap(loadedData.walkability);
    }

    /// <summary>
    /// Captures the same four values that LoadFromObject restores, creating the grid element if
    /// needed to read its walkability.
    /// </summary>
    public object GetSaveStructObject()
    {
        SaveableSystem.SandTileControllerSaveStruct obj = new SaveableSystem.SandTileControllerSaveStruct
        {
            isHole = this.isHole,
            mainDirection = this.mainDirection,
            startDirection = this.startDirection,
            walkability = GetOrCreateGridElement().walkabilityMap,
        };

        return obj;
    }

    public Type GetSaveStructType()
    {
        return typeof(SaveableSystem.SandTileControllerSaveStruct);
    }

    public MonoBehaviour GetComponentReference()
    {
        return this;
    }
}
