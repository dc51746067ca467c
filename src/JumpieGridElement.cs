/*
 * Gives a grid cell a puzzle role. Numeric cells show the cells a jump of their value can reach.
 * Hole cells drop the player through and respawn them, and fire cells burn the player and send
 * them back. In Awake the component registers as its GridElement's move delegate, so its
 * OnMoveFinished receives that element's move-finished calls. OnMoveFinished runs DoAction, and
 * when DoAction returns true the player does one small hop in place.
 */
using Lean.Touch;
using System;
using System.Collections.Generic;
using UnityEngine;
using static JumpieGrid;

[RequireComponent(typeof(SpriteRenderer))]
public class JumpieGridElement : MonoBehaviour, OnMoveFinishedDelegate
{
    public JumpieGrid grid;
    public JumpieCellType cellType;
    public int value;

    private SpriteMask mask;
    private GridElement element;

    private SpriteRenderer _renderer;

    private SpriteRenderer renderer
    {
        get
        {
            if (_renderer == null)
            {
                _renderer = GetComponent<SpriteRenderer>();
            }
            return _renderer;
        }
    }

    void Awake()
    {
        // Forces the cached SpriteRenderer lookup now, rather than on first use.
        var _ = renderer;
        // includeInactive is true so the mask is found while its object is disabled. The mask is
        // switched on only during a hole fall.
        mask = GetComponentInChildren<SpriteMask>(true);
        GetGridElement().moveDelegate = this;
    }

    public void InitGraphics()
    {
        switch (cellType)
        {
            case JumpieCellType.Numeric:
                // Values other than 1 to 3 leave the sprite unchanged.
                switch (value)
                {
                    case 1: renderer.sprite = grid.numeric1; break;
                    case 2: renderer.sprite = grid.numeric2; break;
                    case 3: renderer.sprite = grid.numeric3; break;
                }
                break;

            case JumpieCellType.Hole:
                renderer.sprite = grid.hole; break;

            case JumpieCellType.Fire:
                renderer.sprite = grid.fire; break;
        }
    }

    internal bool IsNumericCell()
    {
        return cellType == JumpieCellType.Numeric;
    }

    internal List<GridElement> GetSelection()
    {
        List<GridElement> selection = new List<GridElement>();

        TileGrid grid = GetGridElement().grid;

        // Collects the cells at Manhattan distance exactly value. For value 2 the offsets are
        // (0,±2), (±1,±1) and (±2,0). When dY is 0, both signs give the same cell, and the
        // Contains check drops the duplicate. Positions with no element return null and are
        // skipped.
        for (int dX = -value; dX <= value; dX++)
        {
            int dY = value - Math.Abs(dX);
            for (int jmp = -1; jmp <= 1; jmp += 2)
            {
                int newDY = jmp * dY;

                var newPosition = new Vector2Int(dX, newDY) + GetPosition();

                GridElement elem = grid.GetElementAt(newPosition);
                if (elem != null && !selection.Contains(elem))
                {
                    selection.Add(elem);
                }
            }
        }

        return selection;
    }

    internal Vector2Int GetPosition()
    {
        return GetGridElement().GetPosition();
    }

    internal GridElement GetGridElement()
    {
        if (element == null)
        {
            element = GetComponent<GridElement>();
        }
        return element;
    }

    internal bool DoAction()
    {
        // On a deactivated grid, every cell acts as plain ground and the hop still happens.
        if (!grid.isActive)
        {
            return true;
        }
        var gridController = Globals.Player.grid;
        switch (cellType)
        {
            case JumpieCellType.Numeric:
                grid.ShowSelection(GetSelection());
                return true;
            case JumpieCellType.Hole:
                if (mask)
                {
                    mask.gameObject.SetActive(true);
                    Anims.ChangeColor(this, renderer, Color.white, grid.HoleColor, 0.2f);
                    // The player is forced one cell down with a small visual offset. When that
                    // move finishes, the player respawns and OnRespawn undoes the hole's tint and
                    // mask.
                    gridController.ForceMove(GetPosition() + new Vector2Int(0, -1), new Vector2(0, -0.2f), false, false,
                        (bool canceled) => {
                            gridController.Respawn(0, OnRespawn);
                        }
                        );
                }
                // Returning false means no hop follows after a hole or a fire cell.
                return false;
            case JumpieCellType.Fire:
                DoFire(gridController);
                return false;
        }
        return true;
    }

    void OnRespawn()
    {
        renderer.color = Color.white;
        mask?.gameObject.SetActive(false);
        Globals.Player.jumper.ResetRotation();
    }

    private void DoFire(PlayerGridMoveController gridController)
    {
        var emitter = grid.fireEmitter;
        emitter.transform.position = transform.position + grid.fireOffset;

        emitter.Play();
        Utils.ExecuteDelayed(emitter.Stop, this, grid.fireTime);
        Globals.Player.life.Damage(0.5f, Vector3.zero, false, false, DamageType.Fire);
        // An iterate of 0 makes SmallJump2 invoke the callback at once without hopping, so the
        // player is moved straight back to previousPosition.
        Globals.Player.jumper.SmallJump2(() => gridController.MoveTo(gridController.previousPosition, true), 0);
    }

    public void OnMoveFinished(GameObject obj)
    {
        Globals.Player.life.Damage(0, Vector3.zero, false, false, DamageType.Blunt);
        if (DoAction())
        {
            // One hop in place, with its end angle set to 0.
            Globals.Player.jumper.SmallJump2(null, 0, 1);
        }
    }
}
