/*
 * Drives the debug tools through the test engine loop and checks what they change: cheat keys act
 * on the player's life, the save file, the player's position and movement smoothing, shortcut
 * spawn points either teleport the player or load a scene, and the console and FPS counter draw
 * text on screen. Most tests first call CheatRoom, which registers builders for two scenes, makes
 * the cheat room active, builds it and runs it for a tenth of a second. Keys are then fed one
 * frame at a time through Key. Every error or exception logged during a test is gathered in
 * errors, and most tests end by asserting that none arrived.
 */
using System.Collections.Generic;
using System.IO;
using Host;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The developer's cheat keys, shortcut spawn points, the on-screen log and the FPS display.</summary>
public class DebugToolTests : GameTest
{
    /// <summary>
    /// Only messages of type Error or Exception are added, so warnings and plain logs never fail a
    /// test.
    /// </summary>
    readonly List<string> errors = new List<string>();

    public DebugToolTests()
    {
        // Each test instance adds its own handler, and that handler writes only to this instance's
        // list.
        Application.logMessageReceived += (text, trace, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); };
    }

    /// <summary>
    /// Holds the key down for exactly one engine step, so a cheat sees one press and the key is up
    /// again before the next call.
    /// </summary>
    static void Key(KeyCode key)
    {
        Input.Press(key);
        EngineLoop.Step();
        Input.Release(key);
    }

    /// <summary>
    /// Looked up once by name; the builders and both shortcuts refer to these, so the far
    /// shortcut's target is the scene the Far Room builder serves.
    /// </summary>
    static readonly SceneData cheatRoom = Scenes.Data("Cheat Room"), farRoom = Scenes.Data("Far Room");

    /// <summary>
    /// A room holding the cheats object, as a developer build's scenes do, two shortcuts (one to a
    /// spot here, one to the far room) and a small grid; opened as the first scene of a new game.
    /// </summary>
    static void CheatRoom()
    {
        // Registered under the scene name, so a later load of Cheat Room, such as the load cheat,
        // can build it again from this builder.
        EngineLoop.SceneBuilders["Cheat Room"] = () =>
        {
            var globals = Scenes.BuildGameScene(cheatRoom, Vector2.zero);
            // The smoothness test relies on the 0.1 s stop time set here.
            var move = globals.player.GetComponent<PlayerMoveController>();
            (move.Speed, move.TimeToFullSpeed, move.TimeToFullStop) = (4f, 0.1f, 0.1f);
            // TeleportTo is where the T cheat puts the player, checked as (4, 0, 0) in the first
            // test.
            new GameObject("Cheats").AddComponent<VariousCheats>().TeleportTo = new Vector3(4, 0, 0);
            // The near shortcut targets this same scene, so H moves the player within it; the far
            // one needs no position because Far Room's builder places the player at (1, 1).
            var near = new GameObject("Shortcut Here").AddComponent<CheatingShortcutSpawnPoint>();
            near.transform.position = new Vector2(-3, 2);
            (near.key, near.scene) = (KeyCode.H, cheatRoom);
            var far = new GameObject("Shortcut Far").AddComponent<CheatingShortcutSpawnPoint>();
            (far.key, far.scene) = (KeyCode.F, farRoom);
            // The 2 by 2 grid gives the shortcut test a TileGrid to attach the player to.
            PuzzleScene.Grid(2, 2);
        };
        EngineLoop.SceneBuilders["Far Room"] = () => Scenes.BuildGameScene(farRoom, new Vector2(1, 1));
        SceneManager.SetActive("Cheat Room");
        EngineLoop.BuildScene(EngineLoop.SceneBuilders["Cheat Room"]);
        EngineLoop.Run(0.1f);
    }

    [Fact]
    public void CheatKeysRefillLifeSaveTeleportAndLoad()
    {
        CheatRoom();
        var player = Globals.Player;
        // UpdateValues(2, 5) leaves the player at 2 of 5 life; R refills it to the total, so
        // current reads 5.
        player.life.UpdateValues(2, 5);
        Key(KeyCode.R);
        Assert.Equal(5f, player.life.current);

        // The position set here is what Alpha1 saves and what the later load must restore.
        player.transform.position = new Vector2(1, -1);
        Key(KeyCode.Alpha1);
        var file = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "save.json")));
        Assert.Equal("Cheat Room", (string)file["sceneName"]);
        Assert.Equal(1f, (float)file["playerX"]);

        Key(KeyCode.T);
        Assert.Equal(new Vector3(4, 0, 0), player.transform.position);
        // Life drops to 3 after saving; the load must bring back the 5 it had when saved.
        player.life.UpdateValues(3, 5);
        Key(KeyCode.Alpha2);
        // Loading replaces the player object, so the wait is for a new Globals.Player and for
        // loading to finish.
        Assert.True(EngineLoop.RunUntil(() => Globals.Player != player && !SceneLoader.isLoading, 5f));
        EngineLoop.Run(0.2f);
        Assert.Equal(new Vector3(1, -1, 0), Globals.Player.transform.position);
        Assert.Equal(5f, Globals.Player.life.current);
        Assert.Empty(errors);
    }

    [Fact]
    public void SmoothnessKeyStepsTheStopTimeDownThenWrapsToFiveTimesTheStartAndShowsIt()
    {
        CheatRoom();
        var move = Globals.Player.move;
        Assert.Equal(0.1f, move.TimeToFullStop);
        // Each P press lowers TimeToFullStop by 0.05, from 0.1 to 0.05 and then to 0; the next
        // press wraps to 0.5, five times the starting 0.1.
        Key(KeyCode.P);
        Assert.Equal(0.05f, move.TimeToFullStop, 4);
        Assert.Contains("Smooth: 0.050", GUI.drawnThisFrame);
        Key(KeyCode.P);
        Assert.Equal(0f, move.TimeToFullStop, 4);
        Key(KeyCode.P);
        Assert.Equal(0.5f, move.TimeToFullStop, 4);
        Assert.Empty(errors);
    }

    [Fact]
    public void TheSmoothnessLabelWaitsForThePlayersMoveController()
    {
        // The cheats object starts while the player is inactive; no error may be logged, and one
        // step after the player is switched on the label appears.
        PlayerMainController player = null;
        EngineLoop.BuildScene(() =>
        {
            var globals = Scenes.Common();
            // The player is switched on later, as a cutscene's scene does.
            (player = globals.player).gameObject.SetActive(false);
            globals.gameObject.SetActive(true);
            new GameObject("Cheats").AddComponent<VariousCheats>();
        });
        EngineLoop.Run(0.1f);
        Assert.Empty(errors);
        player.gameObject.SetActive(true);
        EngineLoop.Step();
        Assert.Contains("Smooth: " + player.move.TimeToFullStop.ToString("0.000"), GUI.drawnThisFrame);
        Assert.Empty(errors);
    }

    [Fact]
    public void AShortcutTeleportsWithinItsSceneFreeOfTheGridAndLoadsAnyOtherScene()
    {
        CheatRoom();
        var player = Globals.Player;
        // With grid movement on, free movement is taken away, as the check after half a second
        // shows.
        player.grid.SetGrid(Object.FindObjectOfType<TileGrid>());
        player.grid.SetGridMovement(true, true);
        EngineLoop.Run(0.5f);
        Assert.False(player.move.AllowMovement);
        // No scene load happens here: the player is put at (-3, 2), grid movement is switched off
        // and free movement comes back.
        Key(KeyCode.H);
        Assert.Equal(new Vector3(-3, 2, 0), player.transform.position);
        Assert.False(player.grid.isGridMovement);
        Assert.True(player.move.AllowMovement);

        // F's shortcut names Far Room, so the player lands at (1, 1), the position Far Room's
        // builder passes.
        Key(KeyCode.F);
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Far Room" && !SceneLoader.isLoading, 5f));
        Assert.Equal(new Vector3(1, 1, 0), Globals.Player.transform.position);
        Assert.Empty(errors);
    }

    [Fact]
    public void TheConsoleShowsTheNewestLogFirstAndTheFpsDisplayAveragesFiftyFrames()
    {
        DebugStuff.ConsoleToGUI console = null;
        EngineLoop.BuildScene(() =>
        {
            console = new GameObject("Console").AddComponent<DebugStuff.ConsoleToGUI>();
            new GameObject("FPS").AddComponent<FPSDisplay>();
        });
        // The console lists the newest message first, each as its text, a STACK line and a blank
        // line, so the warning leads.
        Debug.Log("first line");
        Debug.LogWarning("second line");
        EngineLoop.Step(0.02f);
        Assert.StartsWith("second line\nSTACK: \n\nfirst line\nSTACK: \n\n", GUI.lastTextArea);
        Assert.Equal("v 0.65", GUI.lastLabel);

        // The average reads 0 until fifty frames have been drawn.
        EngineLoop.Run(0.9f, 0.02f);
        // At 0.02 s per frame, 0.9 s is 45 frames, short of fifty; the FPS line is the
        // second-to-last item drawn this frame.
        Assert.Matches(@"^\d+ fps \(0 avg\)$", GUI.drawnThisFrame[GUI.drawnThisFrame.Count - 2]);
        // Another 1.2 s takes the count past fifty frames at 0.02 s each, so both the current rate
        // and the average read 50.
        EngineLoop.Run(1.2f, 0.02f);
        Assert.Contains("50 fps (50 avg)", GUI.drawnThisFrame);
        // The console is kept across a scene change and goes on logging.
        SceneManager.LoadScene("Next");
        EngineLoop.Step(0.02f);
        Debug.Log("after the load");
        EngineLoop.Step(0.02f);
        Assert.StartsWith("after the load", GUI.lastTextArea);
        console.enabled = false;
    }
}
