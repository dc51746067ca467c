/*
 * Runs achievement areas and the Minibang end sequence through the engine loop, then checks each
 * result in three places: Steam's achievement state, the names collected by the stored-achievement
 * callback, and the perma globals. The constructor resets all Steam stats and gives each test its
 * own list of stored names, so counts start from zero. Area builds a trigger at a point that tests
 * only the current player. PermaAfterRestart drops the cached PermaGlobals instance before
 * reading. Minibang and Born build and run the end sequence with short timings. The last test
 * repeats an area and the sequence with no Steam manager in the scene.
 */
using System.Collections.Generic;
using Host;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>Achievement areas and a scripted end award Steam achievements, stored once and kept in perma globals.</summary>
public class AchievementTests : PlayerSceneTest
{
    readonly List<string> stored = new List<string>();

    public AchievementTests()
    {
        // Passing true resets achievements too, so an achievement set by an earlier test cannot
        // make Achieved return true here.
        SteamUserStats.ResetAllStats(true);
        // Handlers of earlier tests stay registered; each fills its own list.
        Callback<UserAchievementStored_t>.Create(r => stored.Add(r.m_rgchAchievementName));
    }

    /// <summary>The scene's Steam manager object, found by its tag.</summary>
    static void SteamManagerObject() =>
        Scenes.Object("Steam Manager", null, typeof(SteamManager), typeof(SteamAchievementManager)).tag = "Steam Manager";

    AchievementArea Area(string name, Vector2 at)
    {
        // The collider is created with the object, so it already exists when AchievementArea is
        // added. Marking it a trigger lets the player walk into it instead of being blocked.
        var go = new GameObject(name + " Area", typeof(BoxCollider2D));
        go.transform.position = at;
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        var area = go.AddComponent<AchievementArea>();
        area.AchievementName = name;
        // Only this object counts: the tests place other colliders in an area and expect no award.
        area.ObjectToTest = player.gameObject;
        return area;
    }

    static bool Achieved(string name)
    {
        SteamUserStats.GetAchievement(name, out bool achieved);
        return achieved;
    }

    /// <summary>Perma globals as a new run of the game reads them back from the perma save.</summary>
    static bool PermaAfterRestart(string key)
    {
        // Clearing the private static _instance field stops the next PermaGlobals.instance access
        // from reusing the in-memory object. The read below therefore shows what a new instance
        // loads.
        typeof(PermaGlobals).GetField("_instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        return PermaGlobals.instance.GetBool(key);
    }

    [Fact]
    public void WalkingIntoAnAchievementAreaSetsItStoresItOnceAndKeepsItInPermaGlobals()
    {
        BuildScene(() =>
        {
            SteamManagerObject();
            Area("REACHED_LIGHTHOUSE", new Vector2(2, 0));
            // The high speed and short ramps make each Walk carry the player fully into or out of
            // the area.
            var move = player.GetComponent<PlayerMoveController>();
            (move.Speed, move.TimeToFullSpeed, move.TimeToFullStop) = (4f, 0.1f, 0.1f);
        });
        Walk(Vector2.right, 1f);
        EngineLoop.Step();
        Assert.True(Achieved("REACHED_LIGHTHOUSE"));
        // Exactly one stored name proves a single store call. The perma key is Achievement_
        // followed by the achievement name.
        Assert.Equal(new[] { "REACHED_LIGHTHOUSE" }, stored);
        Assert.True(PermaGlobals.instance.GetBool("Achievement_REACHED_LIGHTHOUSE"));

        // Leaving and coming back awards again, but the achievement is not set or stored twice.
        Walk(Vector2.left, 1f);
        Walk(Vector2.right, 1f);
        EngineLoop.Step();
        Assert.Single(stored);
        Assert.True(PermaAfterRestart("Achievement_REACHED_LIGHTHOUSE"));
        NoErrors();
    }

    /// <summary>The running game: the title scene's Steam manager serves an area of the first scene.</summary>
    [Fact]
    public void AfterNewGameAnAreaOfTheFirstSceneAwardsThroughTheTitlesSteamManager()
    {
        // Runs the real start-up: the title scene, then submit to reach the main menu, then submit
        // again to load the first scene, waiting up to 8 s for it.
        Scenes.Start();
        EngineLoop.Run(5f);
        MenuTests.Press("submit");
        Assert.True(Rooms.Loaded(Scenes.MainMenu));
        EngineLoop.Run(2f);
        MenuTests.Press("submit");
        Assert.True(Rooms.Loaded(Scenes.FirstScene, 8f));
        // The first scene brings its own player, so the player field is pointed at it before Area
        // reads player.gameObject.
        player = Globals.Player;
        var area = Area("FIRST_STEPS", new Vector2(6, -2));
        // One step before moving the player lets the new area settle into the scene, so the move
        // below registers as an entry into a live trigger.
        EngineLoop.Step();
        player.transform.position = area.transform.position;
        EngineLoop.Step();
        Assert.True(Achieved("FIRST_STEPS"));
        Assert.True(PermaGlobals.instance.GetBool("Achievement_FIRST_STEPS"));
        NoErrors();
    }

    [Fact]
    public void AnAreaAwardsOnlyTheObjectItTestsAndOnlyWhenItsChecksPass()
    {
        AchievementArea tide = null, layer = null;
        BuildScene(() =>
        {
            SteamManagerObject();
            // Something else standing in an area does not count.
            Area("CRAB_SPOT", new Vector2(0, 4));
            Scenes.Object("Crab", null, typeof(BoxCollider2D)).transform.position = new Vector2(0, 4);
            tide = Area("LOW_TIDE", new Vector2(4, 0));
            tide.UseVariableTest = true;
            // The area also needs tide_low to pass the UseValue comparison. The variable is not
            // set yet, so the first visit fails.
            tide.VariableTest = new VariableTransition.Comparison { variableName = "tide_low", comparator = VariableTransition.Comparator.UseValue };
            layer = Area("ON_THE_WALL", new Vector2(-4, 0));
            layer.TestSortingLayer = true;
            layer.SortingLayer = SortingLayer.NameToID("Units");
        });
        EngineLoop.Step();
        Assert.False(Achieved("CRAB_SPOT"));

        player.transform.position = tide.transform.position;
        EngineLoop.Step();
        Assert.False(Achieved("LOW_TIDE"));
        // Leaving and stepping before the retry makes the next placement a fresh entry rather than
        // a continued stay.
        player.transform.position = Vector2.zero;
        EngineLoop.Step();
        Globals.Variables.SetBool("tide_low", true);
        player.transform.position = tide.transform.position;
        EngineLoop.Step();
        Assert.True(Achieved("LOW_TIDE"));

        player.transform.position = layer.transform.position;
        EngineLoop.Step();
        Assert.False(Achieved("ON_THE_WALL"));
        player.transform.position = Vector2.zero;
        EngineLoop.Step();
        // Moving the player's SpriteRenderer to the Units layer is the only change before the
        // second entry, so it is what makes the layer check pass.
        player.GetComponent<SpriteRenderer>().sortingLayerName = "Units";
        player.transform.position = layer.transform.position;
        EngineLoop.Step();
        Assert.True(Achieved("ON_THE_WALL"));
        // No perma key for the crab area confirms that the crab's overlap from the first step
        // never led to an award.
        Assert.False(PermaGlobals.instance.GetBool("Achievement_CRAB_SPOT"));
        NoErrors();
    }

    MinibangAnimation Minibang()
    {
        var go = new GameObject("Minibang", typeof(SpriteRenderer));
        go.transform.position = new Vector2(0, 3);
        var bang = go.AddComponent<MinibangAnimation>();
        bang.newBorn = Scenes.Object("Newborn", go.transform).AddComponent<GameObjectChildrenCollection>();
        bang.firstLight = Scenes.Object("Light", go.transform);
        bang.firstLight.SetActive(false);
        (bang.firstLightAnimTotalTime, bang.whiteScreenDuration, bang.whiteFadeDuration) = (0.5f, 0.2f, 0.2f);
        // The three times set above add up to 0.9 s, well inside Born's 5 s wait. The achievement
        // named here is the one the sequence awards at its end.
        bang.achievementName = "NEWBORN";
        return bang;
    }

    static void Born(MinibangAnimation bang)
    {
        // Both variables are set before the call, so the sequence runs whether or not a Steam
        // manager is present.
        Globals.Variables.SetBool("NPCd7PreMinibanged", true);
        Globals.Variables.SetBool("NPCd8PreMinibanged", true);
        bang.BornIfConditionsMet();
        // RunUntil returns false if the player is still in cutscene mode after 5 s, so a sequence
        // that never ends fails here instead of hanging.
        Assert.True(EngineLoop.RunUntil(() => !Globals.Player.isCutsceneMode, 5f));
        EngineLoop.Step();
    }

    [Fact]
    public void TheEndOfTheMinibangAwardsItsAchievement()
    {
        MinibangAnimation bang = null;
        BuildScene(() =>
        {
            SteamManagerObject();
            bang = Minibang();
        });
        Born(bang);
        Assert.True(Achieved("NEWBORN"));
        Assert.Equal(new[] { "NEWBORN" }, stored);
        Assert.True(PermaAfterRestart("Achievement_NEWBORN"));
        NoErrors();
    }

    /// <summary>
    /// SteamAchievementManager.Instance() threw when no Steam manager object was in the
    /// scene, where its callers expect null: an area logs that it is missing, the Minibang skips
    /// its award.
    /// </summary>
    [Fact]
    public void WithoutASteamManagerAnAreaSaysSoAndTheMinibangStillEnds()
    {
        var logged = new List<string>();
        // Each message is stored as its type followed by its text, so an exception logged by Unity
        // shows up with the Exception prefix checked below.
        Application.LogCallback log = (text, trace, type) => logged.Add(type + ": " + text);
        Application.logMessageReceived += log;
        MinibangAnimation bang = null;
        BuildScene(() =>
        {
            Area("LONELY", new Vector2(4, 0));
            bang = Minibang();
        });
        Born(bang);
        // The handler is removed before the asserts, so a failing assert cannot leave it listening
        // during later tests.
        Application.logMessageReceived -= log;
        // The object named in the message is the area's: the name plus " Area", as built by Area.
        Assert.Contains("Error: No SteamAchievementManager in scene, but achievements are present in this scene (LONELY Area)", logged);
        Assert.DoesNotContain(logged, l => l.StartsWith("Exception"));
        // With no Steam manager there is no award, yet Born's wait for cutscene mode to end still
        // passed.
        Assert.False(Achieved("NEWBORN"));
    }
}
