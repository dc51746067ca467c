/*
 * Builds small puzzle scenes with a 3 by 2 sand grid of flow tiles and drives the player with
 * simulated move input. The tests check that sand carries the player cell by cell to a whirlpool,
 * that a rock pushed onto a chosen cell turns tiles, that a rock pushed elsewhere knocks the
 * player out and then returns, and that the sand prompt follows the active input device. Desert
 * fills the shared grid and tiles fields while the scene is built, so tests read them only after
 * it returns. Its optional callback runs last and may use both fields.
 */
using System.Collections.Generic;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.XInput;
using UnityEngine.UI;
using Xunit;

/// <summary>The sand-flow puzzle.</summary>
public class SandTests : GameTest
{
    TileGrid grid;
    /// <summary>
    /// Flow tiles keyed by grid cell, so (1,0) is the second tile of the bottom row; Desert fills
    /// this dictionary.
    /// </summary>
    readonly Dictionary<Vector2Int, SandTileController> tiles = new Dictionary<Vector2Int, SandTileController>();

    /// <summary>
    /// Sand whose lower left cell is at (2,0): right, right, then up into a whirlpool at (2,1), with
    /// another whirlpool at (1,1); the player stands to its left, with the dust, mask and shadow of
    /// sand walking.
    /// </summary>
    PlayerMainController Desert(System.Action<Globals> more = null) => PuzzleScene.Build(g =>
    {
        g.sandPalette = new GameObject("Sand Palette").AddComponent<SandPalette>();
        var p = g.player;
        var sand = p.gameObject.AddComponent<SandAnimationController>();
        sand.dust = Scenes.Object("Dust", p.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        sand.mask = Scenes.Object("Mask", p.transform, typeof(SpriteMask)).GetComponent<SpriteMask>();
        sand.shadow = p.transform.Find("Shadow").GetComponent<SpriteRenderer>();
        // Cell (x,y) of the grid sits at world (2 + x, y) because the grid is moved to (2,0). A
        // tile's centre adds 0.5 on both axes, so cell (2,1) is at (4.5, 1.5).
        grid = PuzzleScene.Grid(3, 2);
        grid.transform.position = new Vector2(2, 0);
        void Tile(int x, int y, Direction to)
        {
            var t = Scenes.Object("Sand " + x + y, grid.transform, typeof(SpriteRenderer), typeof(BoxCollider2D));
            t.transform.position = new Vector2(2 + x + 0.5f, y + 0.5f);
            t.GetComponent<BoxCollider2D>().isTrigger = true;
            tiles[new Vector2Int(x, y)] = t.AddComponent<SandTileController>();
            tiles[new Vector2Int(x, y)].mainDirection = to;
        }
        Tile(0, 0, Direction.Right);
        Tile(1, 0, Direction.Right);
        Tile(2, 0, Direction.Up);
        Tile(2, 1, Direction.None);
        Tile(1, 1, Direction.None);
        p.transform.position = new Vector2(0.5f, 0.5f);
        more?.Invoke(g);
    });

    /// <summary>Walks right onto the sand and lets go once the sand has the player.</summary>
    static void StepOnSand(PlayerMainController player)
    {
        PuzzleScene.Action("Move").Press(Vector2.right);
        // Move stays held until the sand takes over grid movement, failing after two seconds. The
        // release then leaves the flow alone to carry the player for four seconds of 0.02 s steps.
        Assert.True(EngineLoop.RunUntil(() => player.grid.isGridMovement, 2f));
        PuzzleScene.Action("Move").Release();
        EngineLoop.Run(4f, 0.02f);
    }

    [Fact]
    public void FlowCarriesThePlayerAlongTheTilesToTheWhirlpool()
    {
        var player = Desert();
        var dust = player.GetComponent<SandAnimationController>().dust.gameObject;
        StepOnSand(player);
        // Right, right, then up: from (0,0) through (1,0) and (2,0) to the whirlpool at (2,1).
        Assert.Equal(new Vector2Int(2, 1), grid.inGrid(player.transform.position));
        Assert.True(player.CanSpeak());
        Assert.True(dust.activeSelf);
        Assert.Empty(PuzzleScene.errors);
    }

    [Fact]
    public void RockOnItsCellTurnsTheTilesAndStaysPut()
    {
        GameObject rock = null;
        var player = Desert(g =>
        {
            // The rock starts at grid cell (0,4), one above the trigger cell (0,3) at world (2.5,
            // 3.5), and the player starts above the rock.
            var movable = PuzzleScene.Rock(new Vector2(2.5f, 4.5f));
            movable.disableAfterOneMove = false;
            rock = movable.gameObject;
            var changer = rock.AddComponent<SandTileChanger>();
            changer.grid = grid;
            changer.whenIn = new Vector2Int(0, 3);
            // A tile drawn by no sprite renderer of its own is turned too.
            var bare = Scenes.Object("Bare Sand", grid.transform).AddComponent<SandTileController>();
            bare.transform.position = new Vector2(2.5f, 1.5f);
            // (2.5, 1.5) is cell (0,1), a cell no other tile holds.
            changer.tilesToChange = new List<SandTileInfo> { new SandTileInfo { tile = tiles[new Vector2Int(1, 0)], to = Direction.Up }, new SandTileInfo { tile = bare, to = Direction.Up } };
            g.player.transform.position = new Vector2(2.5f, 6f);
        });
        void WalkDown(float seconds)
        {
            PuzzleScene.Action("Move").Press(Vector2.down);
            EngineLoop.Run(seconds, 0.02f);
            PuzzleScene.Action("Move").Release();
            EngineLoop.Run(1.5f, 0.02f);
        }
        // A 0.3 s press is enough to push the rock one cell down onto (0,3), which turns tile
        // (1,0) to Up.
        WalkDown(0.3f);
        Assert.Equal(new Vector2(2.5f, 3.5f), (Vector2)rock.transform.position);
        Assert.Equal(Direction.Up, tiles[new Vector2Int(1, 0)].mainDirection);

        // Walking into it again leaves it on its cell.
        WalkDown(0.5f);
        Assert.Equal(new Vector2(2.5f, 3.5f), (Vector2)rock.transform.position);

        player.transform.position = new Vector2(0.5f, 0.5f);
        StepOnSand(player);
        // With (1,0) now pointing up, the flow goes right once and then up into the other
        // whirlpool at (1,1).
        Assert.Equal(new Vector2Int(1, 1), grid.inGrid(player.transform.position));
        Assert.Empty(PuzzleScene.errors);
    }

    [Fact]
    public void PromptShowsTheButtonsOfTheDeviceInUse()
    {
        GameObject keyboard = null, xbox = null, playStation = null;
        var player = PuzzleScene.Build(g =>
        {
            var prompt = new GameObject("Sand Prompt");
            var controller = prompt.AddComponent<SandInstructionController>();
            // Each container is assigned to the controller field whose name is given; the test
            // then compares the containers' active flags.
            Scenes.Set(controller, "keyboardInstructionContainer", keyboard = Scenes.Object("Keys", prompt.transform));
            Scenes.Set(controller, "gamepadXBOXInstructionContainer", xbox = Scenes.Object("Xbox", prompt.transform));
            Scenes.Set(controller, "gamepadPSInstructionContainer", playStation = Scenes.Object("PlayStation", prompt.transform));
        });
        var input = player.GetComponent<PlayerInput>();
        string Shown() => keyboard.activeSelf + " " + xbox.activeSelf + " " + playStation.activeSelf;
        // The keyboard prompt shows first. After each SwitchCurrentControlScheme with a new
        // device, only that device's container may show: DualShock brings up the PlayStation one
        // and XInput the Xbox one.
        Assert.Equal("True False False", Shown());

        input.SwitchCurrentControlScheme("Gamepad", InputSystem.AddDevice<DualShockGamepad>());
        Assert.Equal("False False True", Shown());
        input.SwitchCurrentControlScheme("Keyboard&Mouse", InputSystem.AddDevice<Keyboard>());
        Assert.Equal("True False False", Shown());
        input.SwitchCurrentControlScheme("Gamepad", InputSystem.AddDevice<XInputController>());
        Assert.Equal("False True False", Shown());
        Assert.Empty(PuzzleScene.errors);
    }

    [Fact]
    public void RockPushedIntoTheFlowKnocksThePlayerOutAndGoesBack()
    {
        GameObject rock = null, checkpoint = null;
        var player = Desert(g =>
        {
            var eyes = GameObject.Find("Main Camera").AddComponent<EyesShutter>();
            eyes.top = Scenes.Object("Top Lid", null, typeof(Image)).GetComponent<Image>();
            eyes.bot = Scenes.Object("Bottom Lid", null, typeof(Image)).GetComponent<Image>();
            eyes.totalShutTime = 0.3f;
            checkpoint = new GameObject("Checkpoint");
            checkpoint.transform.position = new Vector2(0.5f, 3f);
            // The rock starts at cell (2,2), not the trigger cell (0,3), and the player stands
            // just above it at y 3.3.
            rock = PuzzleScene.Rock(new Vector2(4.5f, 2.5f)).gameObject;
            // Pushed anywhere but its cell, the rock arms its impact collider.
            var changer = rock.AddComponent<SandTileChanger>();
            changer.grid = grid;
            changer.whenIn = new Vector2Int(0, 3);
            var impact = Scenes.Object("Impact", rock.transform, typeof(BoxCollider2D));
            impact.GetComponent<BoxCollider2D>().isTrigger = true;
            impact.GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
            // Its checkpoint is where the asserts below expect the fainted player to reappear.
            impact.GetComponent<BoxCollider2D>().enabled = false;
            impact.AddComponent<ImpactCollider>().playerCheckPointObject = checkpoint;
            g.player.transform.position = new Vector2(4.5f, 3.3f);
        });
        PuzzleScene.Tap(Vector2.down, 1.5f);
        // One push moves the rock down to (4.5, 1.5), the whirlpool cell (2,1), and the asserts
        // expect its TileMovable to be off there.
        Assert.Equal(new Vector2(4.5f, 1.5f), (Vector2)rock.transform.position);
        Assert.False(rock.GetComponent<TileMovable>().enabled);

        // Back at the start, the player rides the flow right and up into the cell that now holds
        // the rock.
        player.transform.position = new Vector2(0.5f, 0.5f);
        PuzzleScene.Action("Move").Press(Vector2.right);
        Assert.True(EngineLoop.RunUntil(() => player.grid.isGridMovement, 2f));
        PuzzleScene.Action("Move").Release();
        // Revived at the checkpoint, free to walk again.
        Assert.True(EngineLoop.RunUntil(() => player.isFaint, 4f) && EngineLoop.RunUntil(() => !player.isFaint, 4f));
        Assert.Equal((Vector2)checkpoint.transform.position, (Vector2)player.transform.position);
        Assert.True(player.move.AllowMovement);
        // After the revival the rock is back on its starting cell and movable again.
        Assert.Equal(new Vector2(4.5f, 2.5f), (Vector2)rock.transform.position);
        Assert.True(rock.GetComponent<TileMovable>().enabled);
        Assert.Empty(PuzzleScene.errors);
    }
}
