/*
 * Helpers and tests for grid puzzles. PuzzleScene builds a common scene around a callback that
 * adds each test's pieces, then drives the player's input actions a step at a time. The tests
 * place a grid of GridElement maps and give the player grid movement. They then tap directions or
 * click and check the resulting cells, selections, layers and life. PuzzleScene.errors is shared
 * and static, so Build clears it and each test asserts it is empty at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The scene of the grid, push-block and sand puzzles: the common scene with the player's events,
/// a text box, the action key wired and the jumper moving the player itself.
/// </summary>
static class PuzzleScene
{
    /// <summary>Errors and exceptions logged since the last Build.</summary>
    public static readonly List<string> errors = new List<string>();

    /// <summary>
    /// A static constructor runs once, so the log handler is subscribed only once however many
    /// scenes are built; warnings and plain logs are ignored, and only errors and exceptions count.
    /// </summary>
    static PuzzleScene()
    {
        Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(text); };
    }

    public static PlayerMainController Build(Action<Globals> more)
    {
        // Cleared first so a test sees only what was logged while building and running its own
        // scene.
        errors.Clear();
        Globals.SetupNewGame();
        EngineLoop.BuildScene(() => Contents(more));
        // One engine step runs before the player is returned, so tests start from a scene that has
        // already ticked once.
        EngineLoop.Step();
        return Globals.Player;
    }

    /// <summary>What the scene holds, for Build and for a scene builder.</summary>
    public static void Contents(Action<Globals> more)
    {
        var globals = Scenes.Common();
        Scenes.TextBox(globals);
        var player = globals.player;
        var move = player.GetComponent<PlayerMoveController>();
        move.Speed = 4;
        move.TimeToFullSpeed = move.TimeToFullStop = 0.1f;
        // The callback runs after the common pieces exist but before the globals object is
        // activated, so it can still change the player and add grid objects.
        more(globals);
        globals.gameObject.SetActive(true);
    }

    public static InputAction Action(string name) => Globals.Player.GetComponent<PlayerInput>().actions[name];

    /// <summary>Holds a direction for one frame, then lets it go and lets the move play out.</summary>
    public static void Tap(Vector2 direction, float settle = 1f)
    {
        // Pressed for a single 0.02 s step, which is enough for the grid mover to take one move;
        // the settle time then runs in 0.02 s steps so the move completes before the caller
        // asserts.
        Action("Move").Press(direction);
        EngineLoop.Step(0.02f);
        Action("Move").Release();
        EngineLoop.Run(settle, 0.02f);
    }

    public static void Click()
    {
        // No settle time is run here, so callers step or run the engine themselves after a click.
        Action("Click").Press();
        EngineLoop.Step(0.02f);
        Action("Click").Release();
    }

    /// <summary>A rock one tile wide that the player pushes: its trigger is also what the player looks at.</summary>
    public static TileMovable Rock(Vector2 at)
    {
        var rock = new GameObject("Rock", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D));
        rock.transform.position = at;
        // The collider is a trigger and the body is kinematic, so the rock does not collide
        // physically and only the tile movement displaces it.
        rock.GetComponent<BoxCollider2D>().isTrigger = true;
        rock.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        var movable = rock.AddComponent<TileMovable>();
        movable.bodyCollider = rock.GetComponent<BoxCollider2D>();
        return movable;
    }

    /// <summary>A grid of 1-unit cells (PPU 10, 10-pixel tiles) with its lower left corner at the origin.</summary>
    public static TileGrid Grid(int width, int height)
    {
        var grid = new GameObject("Grid").AddComponent<TileGrid>();
        grid.width = width;
        grid.height = height;
        grid.tileSize = 10;
        return grid;
    }

    public static GridElement Element(string name, TileGrid grid, Vector2Int cell, string map, params Type[] components)
    {
        var element = Scenes.Object(name, grid.transform, components).AddComponent<GridElement>();
        // Elements sit at cell centres: cell (3,1) becomes (3.5,1.5), which Cell in GridTests
        // truncates back to (3,1).
        element.transform.position = new Vector2(cell.x + 0.5f, cell.y + 0.5f);
        // Map lines are separated by newlines, and the first line is the top row, as the tests
        // below show.
        element.walkabilityMap = map;
        element.validOnEveryLayer = true;
        return element;
    }
}

/// <summary>Grid puzzles.</summary>
public class GridTests : GameTest
{
    /// <summary>
    /// Truncating positions maps a point anywhere inside a cell to that cell; (0.4,1.6) gives
    /// (0,1). This holds only for non-negative positions.
    /// </summary>
    static Vector2Int Cell(Component c) => new Vector2Int((int)c.transform.position.x, (int)c.transform.position.y);

    [Fact]
    public void PlayerStepsOnWalkableCellsWhileTheEnemyTakesItsTurns()
    {
        TileGrid grid = null;
        LavaPuddingTurneable pudding = null;
        var player = PuzzleScene.Build(g =>
        {
            grid = PuzzleScene.Grid(4, 3);
            // In a 3-row map the first line is row y=2, so the x blocks cell (0,2); that is the
            // cell refused by the upward tap below.
            PuzzleScene.Element("Floor", grid, Vector2Int.zero, "xooo\noooo\noooo");
            var enemy = PuzzleScene.Element("Pudding", grid, new Vector2Int(3, 1), "o", typeof(SpriteRenderer), typeof(LavaPuddingActor), typeof(Pathfinding.Seeker));
            pudding = enemy.gameObject.AddComponent<LavaPuddingTurneable>();
            pudding.seeker = enemy.GetComponent<Pathfinding.Seeker>();
            pudding.target = g.player.transform;
            var turns = new GameObject("Turns").AddComponent<RogueLikeTurnManager>();
            turns.enemies = new List<ITurneable> { pudding };
            g.player.GetComponent<PlayerGridMoveController>().turnManager = turns;
            // The player starts off centre, at (0.4,1.6), inside cell (0,1); a later assert shows
            // that a step lands on the exact centre (0.5,0.5).
            g.player.transform.position = new Vector2(0.4f, 1.6f);
        });
        player.SetPlayerLayer(-1);
        player.grid.SetGrid(grid);
        player.grid.SetGridMovement(true, true);
        EngineLoop.Run(1f, 0.02f);
        Assert.Equal(new Vector2Int(0, 1), Cell(player));
        Assert.Equal(new Vector2Int(2, 1), Cell(pudding));

        // The enemy will step into (1,1) next turn, so the player may not: it only turns that way.
        PuzzleScene.Tap(Vector2.right);
        Assert.Equal(new Vector2Int(0, 1), Cell(player));
        Assert.Equal(Vector2.right, player.move.GetDirection());
        Assert.Equal(new Vector2Int(2, 1), Cell(pudding));

        // A blocked cell of the map refuses the step too.
        PuzzleScene.Tap(Vector2.up);
        Assert.Equal(new Vector2Int(0, 1), Cell(player));
        Assert.Equal(Vector2.up, player.move.GetDirection());

        // A step taken gives the enemy its turn.
        PuzzleScene.Tap(Vector2.down);
        Assert.Equal(new Vector2(0.5f, 0.5f), (Vector2)player.transform.position);
        Assert.Equal(new Vector2Int(1, 1), Cell(pudding));
        Assert.Empty(PuzzleScene.errors);
    }

    [Fact]
    public void JumpTilesShowTheirReachAndTheLandingTileShowsItsOwn()
    {
        TileGrid grid = null;
        JumpieGrid jumpie = null;
        var player = PuzzleScene.Build(g =>
        {
            grid = PuzzleScene.Grid(3, 3);
            grid.moveType = GridMoveType.Jumpie;
            jumpie = grid.gameObject.AddComponent<JumpieGrid>();
            jumpie.candidateObject = new GameObject("Candidate", typeof(SpriteRenderer));
            jumpie.selectedObject = new GameObject("Selected", typeof(SpriteRenderer));
            jumpie.fireEmitter = new GameObject("Fire", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            jumpie.fireTime = 0.5f;
            // Rows from the top; a digit jumps that far, f burns.
            string[] rows = { "131", ".1.", "2.f" };
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 3; x++)
                {
                    // rows[2 - y] flips the top-first strings so that y counts up from the bottom;
                    // c - '0' turns the digit '2' into the jump value 2.
                    char c = rows[2 - y][x];
                    if (c == '.') continue;
                    var cell = PuzzleScene.Element("Cell", grid, new Vector2Int(x, y), "o", typeof(SpriteRenderer)).gameObject.AddComponent<JumpieGridElement>();
                    cell.grid = jumpie;
                    if (c == 'f') cell.cellType = JumpieGrid.JumpieCellType.Fire; else cell.value = c - '0';
                }
            g.player.transform.position = new Vector2(0.4f, 0.6f);
        });
        // Counts the renderers under the jump grid whose names contain a semicolon, which this
        // test takes to be the shown reach markers.
        int Shown() => jumpie.GetComponentsInChildren<SpriteRenderer>().Count(r => r.name.Contains(";"));
        player.grid.SetGrid(grid);
        player.grid.SetGridMovement(true, true);
        EngineLoop.Run(1.5f, 0.02f);
        // The 2 at (0,0) reaches (0,2), (1,1) and (2,0); the first one is highlighted.
        Assert.Equal(3, Shown());
        Assert.Equal(new Vector2Int(0, 2), jumpie.GetSelection());

        // A settle time of 0.1 s only moves the highlighted target from (0,2) to (1,1); the player
        // does not jump.
        PuzzleScene.Tap(Vector2.right, 0.1f);
        Assert.Equal(new Vector2Int(1, 1), jumpie.GetSelection());

        PuzzleScene.Click();
        EngineLoop.Run(1.5f, 0.02f);
        Assert.Equal(new Vector2(1.5f, 1.5f), (Vector2)player.transform.position);
        // After landing on the 1 at (1,1), the only cell in reach is (1,2), so one marker shows.
        Assert.Equal(new Vector2Int(1, 2), jumpie.GetSelection());
        Assert.Equal(1, Shown());

        // From the 3 at (1,2) over to the fire at (2,0): it burns, and the player hops back.
        PuzzleScene.Click();
        EngineLoop.Run(1.5f, 0.02f);
        PuzzleScene.Tap(Vector2.right, 0.1f);
        Assert.Equal(new Vector2Int(2, 0), jumpie.GetSelection());
        float life = player.life.current;
        PuzzleScene.Click();
        EngineLoop.Run(3f, 0.02f);
        // Landing on fire costs half a life, and the player ends back on (1,2), at centre
        // (1.5,2.5).
        Assert.Equal(life - 0.5f, player.life.current);
        Assert.Equal(new Vector2(1.5f, 2.5f), (Vector2)player.transform.position);
        Assert.Empty(PuzzleScene.errors);
    }

    [Fact]
    public void StairsOpenOnlyFromTheFloorAndLayerChangersSwitchTheGridLayer()
    {
        TileGrid grid = null;
        LayerChanger changer = null;
        GridStairActor stair = null;
        int wentDown = 0;
        var player = PuzzleScene.Build(g =>
        {
            grid = PuzzleScene.Grid(3, 2);
            grid.currentLayer = 1;
            // With two rows, the first line blocks the top row y=1 and the second opens the bottom
            // row y=0; validOnEveryLayer is false, so this map is tied to a layer.
            var floor = PuzzleScene.Element("Floor", grid, Vector2Int.zero, "xxx\nooo");
            floor.validOnEveryLayer = false;
            changer = new GameObject("Layer Changer", typeof(BoxCollider2D)).AddComponent<LayerChanger>();
            changer.transform.position = new Vector2(1.5f, 4f);
            changer.GetComponent<BoxCollider2D>().isTrigger = true;
            changer.direction = LayerChanger.Direction.DownToUp;
            changer.levelALayer = 1;
            changer.grid = grid;
            changer.whenGoDown.AddListener(() => wentDown++);
            stair = Scenes.Object("Stair", new GameObject("Stair A").transform, typeof(BoxCollider2D)).AddComponent<GridStairActor>();
            stair.transform.position = new Vector2(1.5f, 1.5f);
            stair.ActDistance = 5;
            stair.stairsWhenOpen = new GameObject("Steps");
            stair.stairsWhenOpen.SetActive(false);
            // Line -1 replaces the whole map, a line from 0 up one row counted from the bottom.
            stair.onOpen = new List<GridElementModification> {
                new GridElementModification { element = floor, newWalkability = "xxx\nxxo", forLine = -1 },
                new GridElementModification { element = floor, newWalkability = "ooo", forLine = 1 } };
            g.player.transform.position = new Vector2(1.5f, 5f);
        });
        player.SetPlayerLayer(1);
        // Checks the step between cell (1,1) and cell (1,0), the passage the stair is meant to
        // open.
        bool Open() => grid.IsWalkable(new Vector2Int(1, 1), new Vector2Int(1, 0), false);

        // The player is on layer 1 and 3.5 units from the stair, inside ActDistance 5, yet the
        // click leaves the stair untouched.
        PuzzleScene.Click();
        EngineLoop.Step(0.02f);
        Assert.True(stair.gameObject.activeSelf);

        // Down through the changer: the grid and the player go to layer 0.
        player.transform.position = new Vector2(1.5f, 4f);
        EngineLoop.Step(0.02f);
        player.transform.position = new Vector2(1.5f, 2.5f);
        EngineLoop.Step(0.02f);
        Assert.Equal(1, wentDown);
        Assert.Equal(0, grid.currentLayer);
        Assert.Equal(TileGridWalkabilityRule.WalkableIfAtLeastOne, grid.walkabilityRule);
        Assert.True(player.OnLayer(0));
        Assert.False(Open());

        PuzzleScene.Click();
        EngineLoop.Step(0.02f);
        Assert.True(Open());
        Assert.False(grid.IsWalkable(new Vector2Int(0, 0), new Vector2Int(0, 1), false));
        Assert.False(stair.gameObject.activeSelf);
        Assert.True(stair.stairsWhenOpen.activeSelf);
        // The variable's name ends with the name of the stair's parent object, "Stair A", which
        // was created in the build callback.
        Assert.True(Globals.Variables.GetBool("stair_open_Stair A"));
        Assert.Empty(PuzzleScene.errors);
    }
}
