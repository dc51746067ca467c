using System.Collections.Generic;
using System.IO;
using Host;
using Newtonsoft.Json.Linq;
using SaveableSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Saving on a bench, Continue from the main menu, perma globals and old saves.</summary>
public class SaveTests : GameTest
{
    /// <summary>A room with a save bench below the entrance, its seat on the bench, and a lamp.</summary>
    static void BenchRoom()
    {
        Scenes.Register();
        Rooms.Register("Bench Room", () =>
        {
            var bench = new GameObject("Bench", typeof(BoxCollider2D));
            bench.transform.position = new Vector2(0, -1.2f);
            bench.AddComponent<SaveActor>().sitPoint = Vector2.zero;
            Rooms.Lamp(new Vector2(4, 4));
        });
        Rooms.Open("Bench Room");
    }

    [Fact]
    public void SittingOnABenchSavesAndContinueRestoresTheSceneThePlayerAndTheState()
    {
        BenchRoom();
        var player = Globals.Player;
        player.life.Damage(2);
        Globals.Variables.SetBool("door_open", true);
        Globals.Variables.SetVarObject("coins", 3);
        PermaGlobals.instance.SetBool("ending_seen", true);
        Globals.MagicMirrorsStates.Add(new MagicMirrorControllerSaveStruct { assetName = "Beach Mirror", scrambledIndex = 2 });
        var lamp = GameObject.Find("Lamp");
        lamp.transform.position = new Vector2(6, 1);
        lamp.GetComponent<EasySpriteAnimation>().enabled = false;
        Assert.False(SceneUI.instance().SaveIcon.enabled || SceneUI.instance().LoadingScreenIcon.enabled);

        player.sit.JumpTime = 0.6f;
        Rooms.Click();
        // The seat is lower: the player goes down to it steadily from where they stood.
        float y = player.transform.position.y;
        EngineLoop.Run(0.2f);
        Assert.True(player.transform.position.y < y && y < 0);
        Assert.True(EngineLoop.RunUntil(() => player.sit.isSit, 2f));
        Assert.Equal(5f, player.life.current);
        var file = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "save.json")));
        Assert.Equal("Bench Room", (string)file["sceneName"]);
        Assert.Equal(5f, (float)file["playerCurrentHealth"]);
        var saved = file.ToObject<JsonSaveData>();
        Assert.Equal(true, saved.GetGlobalVariablesDict()["door_open"]);
        Assert.Equal(3, saved.GetGlobalVariablesDict()["coins"]);
        Assert.Equal("Beach Mirror", saved.magicMirrorsStates[0].assetName);
        SceneSaveData room = null;
        Assert.True(saved.GetSceneState("Bench Room", ref room));
        Assert.Equal("lamp", room.saveLoadComponentsSaveStructs[0].uniqueId);
        float savedX = saved.playerX, savedY = saved.playerY;

        // The save icon shows while the save blocks the bench; after it, the action stands up.
        EngineLoop.Run(0.6f);
        Assert.True(SceneUI.instance().SaveIcon.enabled);
        Rooms.Click();
        Assert.True(player.sit.isSit);
        EngineLoop.Run(1f);
        Assert.False(SceneUI.instance().SaveIcon.enabled);
        Rooms.Click();
        Assert.True(EngineLoop.RunUntil(() => !player.sit.isSit, 2f));
        Assert.False(player.isCutsceneMode);

        Globals.SetupNewGame();
        PersistentManager.instance.SetupNewGame();
        SaveSystem.SetupNewGame();
        SceneManager.LoadScene(Scenes.MainMenu);
        Assert.True(Rooms.Loaded(Scenes.MainMenu));
        var menu = Object.FindObjectOfType<MenuController>();
        Assert.True(menu.continueButton.interactable);
        menu.ClickContinue();
        Assert.True(Rooms.Loaded("Bench Room", 8f));
        EngineLoop.Run(0.5f);
        player = Globals.Player;
        Assert.Equal(new Vector3(savedX, savedY, 0), player.transform.position);
        Assert.Equal(5f, player.life.current);
        Assert.True(Globals.Variables.GetBool("door_open"));
        Assert.Equal(3, Globals.Variables.GetInt("coins"));
        Assert.Equal(2, Globals.MagicMirrorsStates[0].scrambledIndex);
        lamp = GameObject.Find("Lamp");
        Assert.Equal(new Vector3(6, 1, 0), lamp.transform.position);
        Assert.False(lamp.GetComponent<EasySpriteAnimation>().enabled);
        // Perma globals belong to no save: a new game keeps them, and so does a later run.
        NewRun();
        Assert.True(PermaGlobals.instance.GetBool("ending_seen"));
        Assert.False(Globals.Variables.GetBool("ending_seen"));
    }

    /// <summary>A new run of the game: the perma globals and the relic records are read again from the perma save.</summary>
    internal static void NewRun()
    {
        foreach (var type in new[] { typeof(PermaGlobals), typeof(DialogueRelicsCollector) })
            type.GetField("_instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
    }

    /// <summary>
    /// tests/Data/OldSaves holds a save and a perma save as the versions up to 1.0 wrote them (the
    /// binary serialization of SaveData and PermaSaveData): the beach at (5, -1) with 3 of 3 hearts,
    /// coins#3, door_open#True, met_crab#False, one mirror, the lamp at (6, 1) switched off on
    /// frame 2; perma ending_seen#True, deaths#2.
    /// </summary>
    internal static void CopyOldSaves(string dataDir, [System.Runtime.CompilerServices.CallerFilePath] string source = "")
    {
        Directory.CreateDirectory(dataDir);
        foreach (var file in new[] { "save.dat", "permasave.dat" })
            File.Copy(Path.Combine(Path.GetDirectoryName(source), "Data", "OldSaves", file), Path.Combine(dataDir, file));
    }

    [Fact]
    public void OldBinarySavesAreConvertedOnceAndContinueRestoresThem()
    {
        CopyOldSaves(dataDir);
        NewRun();
        var menu = MenuTests.OpenMenu();
        Rooms.Register(Scenes.FirstScene, () => Rooms.Lamp(new Vector2(4, 4)));
        Assert.True(menu.saveFileConversionCompleteContainer.activeSelf);
        Assert.False(menu.saveFileConversionErrorContainer.activeSelf);
        Assert.True(File.Exists(Path.Combine(dataDir, "save.dat.converted")));
        Assert.False(SaveSystem.CheckAndUpdateOldSaveFiles());
        Assert.True(PermaGlobals.instance.GetBool("ending_seen"));
        Assert.Equal(2, PermaGlobals.instance.GetInt("deaths"));

        menu.ClickContinue();
        Assert.True(Rooms.Loaded(Scenes.FirstScene, 8f));
        Assert.Equal(new Vector3(5, -1, 0), Globals.Player.transform.position);
        Assert.Equal(3, Globals.Variables.GetInt("coins"));
        Assert.True(Globals.Variables.GetBool("door_open"));
        Assert.Equal("Dock", Globals.MagicMirrorsStates[0].areaStates[0].areaName);
        var lamp = GameObject.Find("Lamp");
        Assert.Equal(new Vector3(6, 1, 0), lamp.transform.position);
        Assert.False(lamp.GetComponent<EasySpriteAnimation>().enabled);
        Assert.Equal("demo conversion 1.0", (string)JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "save.json")))["version"]);
    }
}
