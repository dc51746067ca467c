/*
 * Places an object on a TileGrid and gives it a text walkability map. Awake registers the object
 * with the grid, and the map answers whether each covered cell can be entered. The map is rows of
 * characters separated by newlines. GetStringMap pads the rows to equal length, saves the padded
 * text back, and returns the rows reversed so index 0 is the bottom row, the order WalkabilityAt
 * and getSize use. Grid and world positions are converted with the grid's inGrid and realWorld
 * plus pivotOffset. MoveTo either snaps or lerps, and OnMoveFinished can make the player leave the
 * grid before it calls the move delegate.
 */
using UnityEngine;

public class GridElement : MonoBehaviour {

    public TileGrid grid;

    public bool validOnEveryLayer;
    /// <summary>
    /// Used only when validOnEveryLayer is false, and compared with grid.currentLayer.
    /// </summary>
    public int validOnLayer = 0;

    /* Difference between pivot of transform and lowest left corner of lower
     * left element of the map. Pivot is expressed in unit sizes. */
    public Vector2 pivotOffset = new Vector2(0, 0);
    public Vector2 playerOffset = new Vector2(0, 0);

	[TextArea]
	public string walkabilityMap;
    public bool gizmo = true;

    // Called when the object is moved
    public OnMoveFinishedDelegate moveDelegate;
    /// <summary>
    /// When true, finishing a move here calls ExitGrid on the player's grid.
    /// </summary>
    public bool exitGridElement = false;

    private ITurneable turneable;
    private JumpieGridElement jumpieGridElement;

    /// <summary>
    /// 'o' is open and 'x' is blocked. '[' and ']' each block entry from one side only, as
    /// IsWalkableAt shows.
    /// </summary>
    public static char FREEWAY = 'o';
    public static char BLOCK = 'x';
    public static char LEFTBLOCK = '[';
    public static char RIGHTBLOCK = ']';
    internal ITurneable GetTurneable()
    {
        return turneable;
    }

    void Awake () {
        // Falls back to the nearest TileGrid among the parents. If there is none, the element is
        // not registered and GetPosition returns zero.
        if (grid == null)
        {
            grid = GetComponentInParent<TileGrid>();
        }

        if(grid != null)
        {
            grid.Add(this);
        }

        turneable = GetComponent<ITurneable>();
        
    }

    public void SetWalkabilityMap(char map)
    {
        SetWalkabilityMap(map.ToString());
    }

    public void SetWalkabilityMap(string map)
    {
        // The form "row;index" replaces a single row. For example "oxo;1" replaces the second row
        // from the bottom. A wrong number of parts, or an index that is not a number, logs an
        // error and leaves the map unchanged.
        if (map.Contains(";"))
        {
            string[] mapWatAt = map.Split(';');
            if (mapWatAt.Length != 2)
            {
                Debug.LogError("Walkability map not set. " +
                    "Found '" + map + "', expected a two-parameters ';'-divided argument.");
                return;
            }

            short at;
            if (short.TryParse(mapWatAt[1], out at))
            {
                SetWalkabilityMap(mapWatAt[0], at);
            }
            else
            {
                Debug.LogError("Second parameter is '" + mapWatAt[1] + "', " +
                    "expected numeric parameter");
            }
            return;
        }
        // Text without ';' replaces the whole map.
        walkabilityMap = map;
    }

    internal JumpieGridElement GetJumpieGridElement()
    {
        if(jumpieGridElement == null)
        {
            // Cached on the first hit. A null result is looked up again on the next call.
            jumpieGridElement = GetComponent<JumpieGridElement>();
        }

        return jumpieGridElement;
    }

    /// <summary>
    /// at counts rows from the bottom, as WalkabilityAt does; the rows are rebuilt in text order. If
    /// at matches no row, the map comes out unchanged. newRow is not padded here but is padded on the next GetStringMap.
    /// </summary>
    public void SetWalkabilityMap(string newRow, int at)
    {
        string newMap = "";

        // The string map results as chars at the top are placed as the start
        // of the string. Note that this causes bidimensional chart to be mirrored
        // by upper and lower sides.
        string[] stringMap = GetStringMap();
        // Reversing back puts the rows in text order, top first, so bottom index at is at loop
        // index Length-1-at. Example: with 3 rows and at = 0, the last text row is replaced.
        System.Array.Reverse(stringMap);

        for (int row = 0; row < stringMap.Length; row++)
        {
            if (row == stringMap.Length - 1 - at)
            {
                newMap += newRow;
            }
            else
            {
                newMap += stringMap[row];
            }
            
            // Newlines go only between rows, with none at the end.
            if (row < stringMap.Length - 1) newMap += "\n";
        }

        walkabilityMap = newMap;
    }

    /* Searches char walkability as the value written in the map,
     * 'o' for unblocked paths, 'x' for blocked path.
     * */
    public char WalkabilityAt(Vector2Int position, bool relative = true,
        TileGridWalkabilityRule rule = TileGridWalkabilityRule.WalkableIfAtLeastOne)
    {
        // Wrong-layer and out-of-range cells answer by rule. WalkableIfAtLeastOne gives 'x'. Any
        // other rule gives 'o', so those cells count as open.
        char blockingChar = rule == TileGridWalkabilityRule.WalkableIfAtLeastOne ? BLOCK : FREEWAY;

        if (!IsValidOnLayer(grid.currentLayer)) {
            return blockingChar;
        }
        Vector2Int relativePosition = position;
        if (relative)
        {
            // Subtracting the element's grid position makes coordinates local, with (0,0) at the
            // bottom-left cell.
            relativePosition -= GetPosition();
        }
     

        if (relativePosition.x < 0 || relativePosition.x >= getSize().x)
        {
            return blockingChar;
        }
        if (relativePosition.y < 0 || relativePosition.y >= getSize().y)
        {
            return blockingChar;
        }

        // Row y comes from the reversed, padded map, so y counts up from the bottom.
        return GetStringMap()[relativePosition.y].ToCharArray()[relativePosition.x];
    }

    public bool IsWalkableAt(Vector2Int position, 
        Vector2Int from,
        bool relative = true,
        TileGridWalkabilityRule rule = TileGridWalkabilityRule.WalkableIfAtLeastOne)
    {
        char result = WalkabilityAt(position, relative, rule);

        if(result == FREEWAY) return true;
        // ']' blocks only a move from the right on the same row. From (5,2) to (4,2) is refused,
        // while from (4,3) or (3,2) is allowed. '[' is the mirror case.
        if (result == RIGHTBLOCK)
        {
            if (from.y == position.y && from.x > position.x) return false;
            return true;
        }
        else if (result == LEFTBLOCK)
        {
            if (from.y == position.y && from.x < position.x) return false;
            return true;
        }

        // Any other character, including 'x', blocks the cell.
        return false;
    }

    internal void OnMoveFinished(GameObject obj)
    {
        if (this.exitGridElement)
        {
            Globals.Player.grid.ExitGrid();

        }
        if(this.moveDelegate != null)
        {
            this.moveDelegate.OnMoveFinished(obj);
        }
    }

    internal bool IsValidOnLayer(int layer)
    {
        return this.validOnEveryLayer || layer == this.validOnLayer;
    }

    public Vector2Int GetPosition() {
        if (grid == null) return Vector2Int.zero;
        return grid.inGrid(transform.position, pivotOffset);
    }

    public void SetPosition(Vector2Int p) {
        transform.position = grid.realWorld(p, pivotOffset);
    }

    public Vector2Int getSize()
    {
        string[] stringMap = GetStringMap();
        int rows = stringMap.Length;
        // Width comes from the first row, which padding makes equal to every other row. A null map
        // gives (0,0), while an empty string gives one row of width 0.
        return new Vector2Int(rows == 0 ? 0 : stringMap[0].Length, rows);
    }

    internal void MoveTo(Vector2Int destination, float duration)
    {
        Utils.LogVars("move", destination, duration);
        // A duration of zero places the object at once, without a coroutine.
        if (duration == 0)
        {
            SetPosition(destination);
            return;
        }
        Vector2 dest = grid.realWorld(destination, pivotOffset);
        Vector2 start = transform.position;
        // The start point is taken once, when the call is made. The position is then lerped toward
        // the world point of the destination.
        StartCoroutine(Anims.RepeatEnumerator(duration,
            delegate (float t) {
                Vector2 parameter = Vector2.Lerp(start, dest, t);
                transform.position = parameter;
                return false;
            })
        );
    }

    public string[] GetStringMap()
    {
        if (walkabilityMap == null)
        {
            // With no map the size is zero, so every WalkabilityAt call is out of range.
            return new string[] { };
        }
        string[] stringMap = walkabilityMap.Split('\n');

        int size = 0;
        for (int row = 0; row < stringMap.Length; row++)
        {
            size = stringMap[row].Length > size ? stringMap[row].Length : size;
        }

        string newMap = "";
        for (int row = 0; row < stringMap.Length; row++)
        {
            // Short rows are padded with 'o' on the right. For example "x\nxxx" becomes
            // "xoo\nxxx", and that padded text is saved back.
            stringMap[row] = stringMap[row].PadRight(size , 'o');
            newMap += stringMap[row];
            if (row < stringMap.Length - 1) newMap += "\n";
        }

        walkabilityMap = newMap;
        // After the reverse, the last text line is index 0, the bottom row.
        System.Array.Reverse(stringMap);
        return stringMap;
    }

    /**
     * This only works on editor. To use it, just call draw gizmo on
     * scene canvas to show and hide the map at will.
     * **/
    public void DrawAsGizmo()
    {
        if (!gizmo) return;
        Gizmos.color = Color.white;

        // No pivotOffset is passed here, unlike SetPosition, so the drawing starts at the grid
        // point of the position.
        Vector2 pos = grid.realWorld(GetPosition());
            
        // Half of a tile. Cell (i,j) is centred at pos plus (i,j) times unitTileSize.
        float tileSize = grid.unitTileSize / 2;
        Vector2Int size = getSize();

        for (int i = 0; i < size.x; i++)
        {
            for (int j = 0; j < size.y; j++)
            {
                float x = i * tileSize * 2;
                float y = j * tileSize * 2;
                // With from at zero and local cells, a '[' cell in the bottom row right of column
                // 0 draws red. Other bracket cells draw green.
                Gizmos.color = IsWalkableAt(new Vector2Int(i, j), Vector2Int.zero, false) ? Color.green : Color.red;
                DrawGizmo.Rectangle(pos.x - tileSize + x, pos.x + 
                    tileSize + x, pos.y - tileSize + y, pos.y + 
                    tileSize + y, false, 1f, 3f);

                char tileAt = WalkabilityAt(new Vector2Int(i, j), false);
                float horizontalMargin = 0.3f;
                Gizmos.color = Color.red;
                // Each side marker is drawn 0.3 inside the left or right edge of its cell.
                if (tileAt == LEFTBLOCK)
                {
                    DrawGizmo.Line(new Vector2(pos.x - tileSize + x + horizontalMargin, pos.y - tileSize + y), 
                        new Vector2(pos.x - tileSize + x + horizontalMargin, pos.y + 
                        tileSize + y));
                }
                if (tileAt == RIGHTBLOCK)
                {
                    DrawGizmo.Line(new Vector2(pos.x + tileSize + x - horizontalMargin, pos.y - tileSize + y),
                        new Vector2(pos.x + tileSize + x - horizontalMargin, pos.y +
                        tileSize + y));
                }
            }

        }


    }
}
