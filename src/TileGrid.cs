/*
 * Holds the set of GridElements on one grid and converts between world positions and cells. Each
 * tile is tileSize pixels, which is unitTileSize world units. IsWalkable checks a cell against one
 * of two rules over all elements, and can optionally count the cell a turn-based element will move
 * to next. Lookup helpers find the element at a cell or the nearest walkable cell, and
 * OnDrawGizmos draws the lines and elements in the editor.
 */
using Cinemachine;
using Lean.Touch;
using System.Collections.Generic;
using UnityEngine;
using static PlayerMoveController;

public class TileGrid : MonoBehaviour
{
    [Header("Dimensions")]
    public int width;
    public int height;
    public Vector2 offset;
    public int tileSize = 19;

    [Header("Rendering")]
    public int currentLayer = -1;

    [Header("Move Rules")]
    public GridMoveType moveType;
    public TileGridWalkabilityRule walkabilityRule = TileGridWalkabilityRule.WalkableIfNotBlocked;
    public MoveFreedom moveFreedom;

    [Header("Influence Movement")]
    public float forceMovePlayerSpeed = 4;

    [Header("Debug")]
    public bool drawGizmo;
    private JumpieGrid jumpieGrid;
    private Collider2D bounds;
    /// <summary>
    /// Each element is held only once. Lookups by position scan every element, so their cost grows
    /// with the element count.
    /// </summary>
    public HashSet<GridElement> elements = new HashSet<GridElement>();

    internal float unitTileSize => tileSize / Globals.PPU;

    public void Add(GridElement gridElement)
    {
        elements.Add(gridElement);
    }

    internal bool IsWalkable(Vector2Int position, Vector2Int from, bool includeProjection, bool log = false, GridElement whosMoving = null)
    {
        var rule = walkabilityRule;
        switch (rule)
        {
            // A single element that accepts the cell is enough. An empty grid makes no cell
            // walkable.
            case TileGridWalkabilityRule.WalkableIfAtLeastOne:
                foreach (var e in elements)
                {
                    if (e.IsWalkableAt(position, from, true, walkabilityRule))
                    {
                        return true;
                    }
                }
                return false;
            // Every element has to accept the cell, and an empty grid makes every cell walkable.
            // Elements with a turneable are checked only when includeProjection is set.
            case TileGridWalkabilityRule.WalkableIfNotBlocked:
                foreach (var e in elements)
                {
                    var turn = e.GetTurneable();
                    if (turn == null || includeProjection)
                    {
                        if (!e.IsWalkableAt(position, from, true, walkabilityRule))
                        {
                            if (log) {
                                Debug.Log("First Step");
                            }
                            return false;
                        }
                        if (turn != null && includeProjection)
                        {
                            if (log) {
                                Debug.Log("Second Step");
                            }
                            // The cell where a turn-based element will move next counts as blocked
                            // for every mover except that element. whosMoving has to be non-null
                            // on this path.
                            Vector2Int move = turn.nextTurnProjection;
                            if (position == move && whosMoving.gameObject != e.gameObject) {
                                if (log) {
                                    Debug.Log("Third Step");
                                    Debug.Log(turn.gameObject.name + " will be at" + move.ToString());
                                    Debug.Log(whosMoving.gameObject.name + " vs " + turn.gameObject.name);
                                    Debug.Log(whosMoving == e);
                                    Debug.Log(whosMoving.gameObject == e.gameObject);
                                    Debug.Log(whosMoving.Equals(e.gameObject));
                                }
                                return false;
                            } 
                        }
                    }
                }
                return true;
        }
        // Any other rule value makes no cell walkable.
        return false;
    }

    internal GridElement GetElementAt(Vector2Int p)
    {
        foreach (GridElement e in elements)
        {
            // The first match wins. If two elements share a cell, HashSet enumeration order
            // decides which one is returned.
            if (e.GetPosition().Equals(p))
            {
                return e;
            }
        }
        return null;
    }

    internal Collider2D GetBounds()
    {
        if (bounds == null)
        {
            bounds = GetComponent<Collider2D>();
        }
        return bounds;
    }

    internal JumpieGrid GetJumpieGrid()
    {
        if (jumpieGrid == null)
        {
            jumpieGrid = GetComponent<JumpieGrid>();
        }
        return jumpieGrid;
    }

    internal Vector2Int NearestInGrid(Vector2Int to)
    {
        // Clamps into the range 0 to size − 1 on each axis. For example, (−3, 7) on a 5×5 grid
        // becomes (0, 4).
        int x = Utils.Clamp(to.x, 0, width-1);
        int y = Utils.Clamp(to.y, 0, height -1);
        return new Vector2Int(x, y);
    }

    /// <summary>
    /// Tries the clamped cell first. If it is not walkable, the 3×3 block around it is scanned from
    /// (−1,−1) column by column, and the first walkable cell is returned. The neighbours are not
    /// clamped again, and the result is null when none of them is walkable.
    /// </summary>
    internal Vector2Int? Nearest9TileInGrid(Vector2Int to)
    {
        var p = NearestInGrid(to);
        if (IsWalkable(p, p, false))
        {
            return p;
        }
        else
        {
            Vector2Int candiate2;
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    candiate2 = p + new Vector2Int(dx, dy);
                    if (IsWalkable(candiate2, p, false))
                    {
                        return candiate2;
                    }
                }
            }            
        }
        return null;
    }

    void OnDrawGizmos()
    {
        if (!drawGizmo)
        {
            return;
        }
        Gizmos.color = Color.yellow.WithAlpha(0.4f);
        
        Vector2 pos = transform.position + new Vector3(offset.x, offset.y);
        float size = tileSize / Globals.PPU;
        var w = width * size;
        var h = height * size;

        // The 0.01 tolerance keeps float accumulation from skipping the last line at w or h.
        for (float x = 0; x <= w + 0.01; x += size)
        {
            Gizmos.DrawLine(pos + new Vector2(x, 0), pos + new Vector2(x, h));
        }

        for (float y = 0; y <= h + 0.01; y += size)
        {
            Gizmos.DrawLine(pos + new Vector2(0, y), pos + new Vector2(w, y));
        }

        DrawGizmoElements();
    }

    internal void SetWalkabilityRuleDefault()
    {
        // Layer 0 uses the rule that needs only one accepting element. Every other layer uses the
        // rule that any element can block.
        if (currentLayer == 0)
        {
            walkabilityRule = TileGridWalkabilityRule.WalkableIfAtLeastOne;
        } else
        {
            walkabilityRule = TileGridWalkabilityRule.WalkableIfNotBlocked;
        }
    }

    void DrawGizmoElements()
    {
        foreach (GridElement e in elements)
        {
            if (e.IsValidOnLayer(currentLayer))
            {
                e.DrawAsGizmo();
            }
        }
    }

    /// <summary>
    /// The cast truncates toward zero. With unitTileSize 1 and no offsets, 2.7 maps to cell 2, and
    /// −0.4 maps to cell 0 rather than −1.
    /// </summary>
    public Vector2Int inGrid(Vector2 vector2, Vector2 pivotOffset)
    {
        var ret = ((vector2 - transform.position.AsV2()
            - offset - pivotOffset)) / unitTileSize;
        return new Vector2Int((int)ret.x, (int)ret.y);
    }

    public Vector2 realWorld(Vector2Int gridPos, Vector2 pivotOffset)
    {
        // Returns the centre of the cell by adding half a tile. With unitTileSize 1 and no
        // offsets, cell (0,0) maps to (0.5,0.5) from the transform, and inGrid of that point gives
        // (0,0) back.
        return new Vector2(unitTileSize * gridPos.x, unitTileSize * gridPos.y)
            + offset
            + transform.position.AsV2()
            + new Vector2(unitTileSize / 2, unitTileSize / 2)
            + pivotOffset;
    }

    public Vector2Int inGrid(Vector2 vector2)
    {
        return inGrid(vector2, Vector2.zero);
    }

    public Vector2 realWorld(Vector2Int gridPos)
    {
        return realWorld(gridPos, Vector2.zero);
    }

    internal Vector2Int getGridPositionOf(GameObject obj)
    {
        return inGrid(obj.transform.position);
    }
}
