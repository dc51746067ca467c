/*
 * Defines gameplay rooms as rebuildable scene builders, each with its own spawn points, exits and
 * extras, and drives them with simulated input to test scene changes. Register stores a builder
 * under the room name, Open starts a new game in one room, and Loaded waits until a later room is
 * active with no load running. Exits and scripted changers then move the player between rooms or
 * back into the same one. The tests check the blackout overlay, the spawn point and facing on
 * arrival, saved objects restored on return, objects kept across loads, and a faint that waits for
 * the eyes to shut.
 */
using System;
using System.Collections.Generic;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Gameplay rooms, each with its own builder so it can be left and entered again.</summary>
static class Rooms
{
    /// <summary>
    /// Cache of room data by name, shared by every test, so an exit and the room it targets hold
    /// the same SceneData object.
    /// </summary>
    static readonly Dictionary<string, SceneData> data = new Dictionary<string, SceneData>();

    /// <summary>One SceneData per room name, as the project holds one asset per scene.</summary>
    public static SceneData Data(string name)
    {
        if (!data.TryGetValue(name, out var d)) data[name] = d = Scenes.Data(name);
        return d;
    }

    /// <summary>The gameplay scene with spawn point 0 at the origin, the extra spawn points, and what more adds.</summary>
    public static void Register(string name, Action more, params (Vector2 at, SpawnPoint.FACING facing)[] spawns)
    {
        EngineLoop.SceneBuilders[name] = () =>
        {
            var globals = Scenes.BuildGameScene(Data(name), Vector2.zero);
            // The Globals object stays inactive while spawn points and extras are added, so its
            // components and children are not enabled until the room is complete.
            globals.gameObject.SetActive(false);
            var awaker = Object.FindObjectOfType<SceneAwaker>();
            var points = new List<SpawnPoint>(awaker.spawnPoints);
            // Extra spawn points are appended after those the scene already has. With only spawn
            // point 0 present, the first one given here becomes index 1.
            foreach (var (at, facing) in spawns)
            {
                var point = Scenes.Object("Spawn Point " + points.Count).AddComponent<SpawnPoint>();
                point.transform.position = at;
                point.facing = facing;
                points.Add(point);
            }
            awaker.spawnPoints = points.ToArray();
            var move = globals.player.GetComponent<PlayerMoveController>();
            move.Speed = 4;
            move.TimeToFullSpeed = move.TimeToFullStop = 0.1f;
            more?.Invoke();
            globals.gameObject.SetActive(true);
        };
    }

    /// <summary>Opens a registered room as the first scene of a new game and lets its entry finish.</summary>
    public static void Open(string name)
    {
        // Game and save state are set up as for a new game before the room is built.
        Globals.SetupNewGame();
        SaveSystem.SetupNewGame();
        SceneManager.SetActive(name);
        EngineLoop.BuildScene(EngineLoop.SceneBuilders[name]);
        EngineLoop.Run(0.1f);
        // A load left running by an earlier game (the flag is static) ends with this scene's entry.
        EngineLoop.RunUntil(() => !SceneLoader.isLoading, 3f);
    }

    /// <summary>A one-unit trigger area.</summary>
    public static GameObject Area(string name, Vector2 at)
    {
        var area = new GameObject(name, typeof(BoxCollider2D));
        area.transform.position = at;
        area.GetComponent<BoxCollider2D>().isTrigger = true;
        return area;
    }

    /// <summary>An exit: a trigger area that loads the target room at the given spawn point.</summary>
    public static ChangeSceneOnTrigger Exit(Vector2 at, string target, int spawn)
    {
        var change = Area("Exit to " + target, at).AddComponent<ChangeSceneOnTrigger>();
        change.sceneData = Data(target);
        change.spawnPointIndex = spawn;
        change.BlackoutTime = 0.5f;
        change.BlackoutColor = Color.black;
        return change;
    }

    /// <summary>A lamp whose animation frame, on/off state and position are saved with the scene.</summary>
    public static EasySpriteAnimation Lamp(Vector2 at)
    {
        var lamp = new GameObject("Lamp", typeof(SpriteRenderer));
        lamp.transform.position = at;
        var anim = lamp.AddComponent<EasySpriteAnimation>();
        anim.sprites = new List<Sprite> { Scenes.Blank("Off"), Scenes.Blank("On"), Scenes.Blank("Bright") };
        anim.frequency = 100;
        var saved = lamp.AddComponent<SaveLoadComponents>();
        // saveTransform keeps the position, and the selection adds the EasySpriteAnimation
        // component, whose enabled flag the first test checks after returning.
        saved.saveTransform = true;
        // The fixed unique id lets the rebuilt lamp match the state captured for it when the room
        // was left.
        Scenes.Set(saved, "_uniqueId", "lamp");
        saved.saveablesSelection = new List<SaveableSelection> { new SaveableSelection { saveThis = true, typeName = typeof(EasySpriteAnimation).FullName } };
        return anim;
    }

    public static InputAction Action(string name) => Globals.Player.GetComponent<PlayerInput>().actions[name];

    public static void Click()
    {
        // The click is held for exactly one frame, then released, with 0.2 s for it to take
        // effect.
        Action("Click").Press();
        EngineLoop.Step();
        Action("Click").Release();
        EngineLoop.Run(0.2f);
    }

    public static bool Loaded(string name, float seconds = 5f) =>
        EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == name && !SceneLoader.isLoading, seconds);
}

/// <summary>Scene changes through exits and scripted loads.</summary>
public class SceneChangeTests : GameTest
{
    [Fact]
    public void WalkingIntoAnExitFadesCapturesTheRoomAndEntersTheNextAtItsSpawnPoint()
    {
        Rooms.Register("Room A", () =>
        {
            Rooms.Exit(new Vector2(0, -3), "Room B", 1);
            Rooms.Lamp(new Vector2(4, 4));
            var music = Scenes.Object("Music", new GameObject("Level").transform);
            Scenes.Object("Music Source", music.transform);
            // The Music object is nested under Level here. The asserts after the change expect it
            // moved to the root and still present with its child.
            music.AddComponent<DontDestroyOnload>();
        });
        Rooms.Register("Room B", () => Rooms.Exit(new Vector2(8, 5), "Room A", 0), (new Vector2(5, 5), SpawnPoint.FACING.LEFT));
        Rooms.Open("Room A");
        var lamp = GameObject.Find("Lamp");
        // Moving the lamp and disabling its animation gives it state that differs from a fresh
        // build, so finding that state again on return shows it was saved and restored.
        lamp.transform.position = new Vector2(6, 1);
        lamp.GetComponent<EasySpriteAnimation>().enabled = false;

        Rooms.Action("Move").Press(Vector2.down);
        Assert.True(EngineLoop.RunUntil(() => SceneLoader.isLoading, 3f));
        Rooms.Action("Move").Release();
        EngineLoop.Run(0.4f);
        // 0.4 s into the 0.5 s blackout, the overlay is already more than half opaque.
        Assert.True(Globals.instance().ScreenOverlay.color.a > 0.5f);
        Assert.True(Rooms.Loaded("Room B"));
        var player = Globals.Player;
        Assert.Equal(new Vector3(5, 5, 0), player.transform.position);
        Assert.Equal(Vector2.left, player.move.lastMeaningfulDirection);
        Assert.Equal(0f, Globals.instance().ScreenOverlay.color.a, 2);
        Assert.False(player.isCutsceneMode);
        Assert.Null(GameObject.Find("Music").transform.parent);
        Assert.NotNull(GameObject.Find("Music Source"));

        // From (5,5), walking right reaches Room B's exit at (8,5), which leads back to Room A at
        // spawn 0.
        Rooms.Action("Move").Press(Vector2.right);
        Assert.True(EngineLoop.RunUntil(() => SceneLoader.isLoading, 3f));
        Rooms.Action("Move").Release();
        Assert.True(Rooms.Loaded("Room A"));
        lamp = GameObject.Find("Lamp");
        Assert.Equal(new Vector3(6, 1, 0), lamp.transform.position);
        Assert.False(lamp.GetComponent<EasySpriteAnimation>().enabled);
        Assert.Equal(Vector3.zero, Globals.Player.transform.position);
    }

    [Fact]
    public void AScriptedChangeToTheSameSceneReplaysTheEntryInPlaceUnlessAlwaysReloaded()
    {
        SceneChanger changer = null;
        Rooms.Register("Room A", () =>
        {
            changer = new GameObject("Cutscene End").AddComponent<SceneChanger>();
            changer.sceneData = Rooms.Data("Room A");
            changer.spawnPointIndex = 1;
            changer.BlackoutTime = 0.5f;
        }, (new Vector2(2, 3), SpawnPoint.FACING.UP));
        Rooms.Open("Room A");
        var first = GameObject.Find("Cutscene End");
        int before = 0;
        changer.BeforeChangeScene.AddListener(() => before++);
        Globals.Player.SetCutsceneMode(true);

        // The second call comes while the first change is under way, and only one
        // BeforeChangeScene event is expected.
        changer.InitChangeScene();
        changer.InitChangeScene();
        Assert.True(Rooms.Loaded("Room A"));
        // Unity's overloaded == shows this is the same instance, so the room was not rebuilt.
        Assert.True(first == GameObject.Find("Cutscene End"));
        Assert.Equal(1, before);
        Assert.Equal(new Vector3(2, 3, 0), Globals.Player.transform.position);
        Assert.Equal(Vector2.up, Globals.Player.move.lastMeaningfulDirection);
        Assert.False(Globals.Player.isCutsceneMode);
        Assert.Equal(0f, Globals.instance().ScreenOverlay.color.a, 2);

        changer.alwaysReloadScene = true;
        changer.spawnPointIndex = 0;
        changer.InitChangeScene();
        // With alwaysReloadScene the scene is rebuilt, so the old object is destroyed and compares
        // equal to null.
        Assert.True(EngineLoop.RunUntil(() => first == null, 3f));
        Assert.True(Rooms.Loaded("Room A"));
        Assert.Equal(Vector3.zero, Globals.Player.transform.position);
    }

    [Fact]
    public void AFaintWhileTheEyesOpenMovesThePlayerOnlyOnceTheyAreShut()
    {
        Rooms.Register("Room A", () =>
        {
            var eyes = GameObject.Find("Main Camera").AddComponent<EyesShutter>();
            eyes.top = Scenes.Object("Top Lid", null, typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>();
            eyes.bot = Scenes.Object("Bottom Lid", null, typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>();
        });
        Rooms.Open("Room A");
        var player = Globals.Player;
        Camera.main.GetComponent<EyesShutter>().OpenEye();
        EngineLoop.Run(0.5f);

        // The shut takes a second; the opening, had it gone on, would end halfway through it.
        player.life.ImpactAndFaint(new Vector3(3, 0), true);
        // 0.8 s is still inside the one-second shut, so the player must not have moved yet.
        EngineLoop.Run(0.8f);
        Assert.Equal(Vector3.zero, player.transform.position);
        Assert.True(EngineLoop.RunUntil(() => player.transform.position == new Vector3(3, 0), 0.5f));
    }
}
