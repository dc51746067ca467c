/*
 * When this object reaches grid cell whenIn, it rewrites the flow settings of the listed sand
 * tiles, refreshes their animation and grid data, and disables itself and any TileMovable on the
 * object. It checks the cell only after moving more than 0.05 units since the last check. Awake
 * snapshots the tiles' original settings, and Reset restores them and re-enables both components.
 */
using System.Collections.Generic;
using UnityEngine;

public class SandTileChanger : MonoBehaviour, Resettable
{
    /// <summary>
    /// The snapshot reuses SandTileInfo, with holeToNonHole holding the original isHole value
    /// rather than a change request.
    /// </summary>
    List<SandTileInfo> ogTilesInfos = new List<SandTileInfo>();
    public TileGrid grid;
    public Vector2Int whenIn;
    public List<SandTileInfo> tilesToChange;

    [Header("Debug")]
    public bool showCurrentPosition;

    private Vector3 lastPosition;

    private void Awake()
    {
        lastPosition = transform.position;
        if (grid == null)
        {
            grid = GetComponentInParent<TileGrid>();
        }

        SaveOGTilesInfos();
    }

    private void SaveOGTilesInfos()
    {
        foreach (SandTileInfo tilesChange in tilesToChange)
        {
            SandTileController controller = tilesChange.tile;
            // startDirection is neither captured here nor changed in CheckIfInGrid.
            SandTileInfo sandInfo = new SandTileInfo
            {
                tile = controller,
                endsToNil = controller.endsToNil,
                startsFromNil = controller.startFromNil,
                to = controller.mainDirection,
                holeToNonHole = controller.isHole
            };
            ogTilesInfos.Add(sandInfo);
        }
    }

    private void Update()
    {
        if (Vector3.Distance(lastPosition, transform.position) > .05f)
        {
            lastPosition = transform.position;
            Debug.Log("checkin");
            CheckIfInGrid();
        }
    }

    private void CheckIfInGrid()
    {
        // Away from the target cell, the ImpactCollider child (if any) is activated instead.
        if (grid.inGrid(transform.position) == whenIn)
        {
            foreach (SandTileInfo tilesChange in tilesToChange)
            {
                tilesChange.tile.mainDirection = tilesChange.to;
                tilesChange.tile.startFromNil = tilesChange.startsFromNil;
                tilesChange.tile.endsToNil = tilesChange.endsToNil;
                // Changes can only fill a hole, never create one.
                if (tilesChange.holeToNonHole && tilesChange.tile.isHole)
                {
                    tilesChange.tile.isHole = false;
                }
                tilesChange.tile.UpdateAnimation();// we set the animation and also the gridElementMovement
                tilesChange.tile.UpdateGridElement();
            }
            // Disabling stops further checks until Reset re-enables the component.
            EnableMovableAndSelf(false);
        }
        else
        {
            ImpactCollider impactCollider = GetComponentInChildren<ImpactCollider>();
            if (impactCollider != null)
            {
                impactCollider.ActivateCollider(true);
            }
        }
    }

    private void EnableMovableAndSelf(bool v)
    {
        TileMovable tileMovable = GetComponent<TileMovable>();
        if (tileMovable != null)
        {
            tileMovable.enabled = v;
        }
        this.enabled = v;
    }

    void OnDrawGizmos()
    {
        if (!showCurrentPosition)
            return;
        Debug.Log("SandTileChanger position: " + grid.inGrid(transform.position));
    }

    public Resettable.WHEN WhenShouldReset()
    {
        return Resettable.WHEN.ONLY_MANUALLY;
    }

    /// <summary>
    /// Restores every captured setting, including isHole, then re-enables movement and checking.
    /// </summary>
    public void Reset()
    {
        foreach (SandTileInfo original in ogTilesInfos)
        {
            SandTileController controller = original.tile;
            controller.endsToNil = original.endsToNil;
            controller.startFromNil = original.startsFromNil;
            controller.mainDirection = original.to;
            controller.isHole = original.holeToNonHole;
            controller.UpdateAnimation();
            controller.UpdateGridElement();
        }
        EnableMovableAndSelf(true);
    }

}
