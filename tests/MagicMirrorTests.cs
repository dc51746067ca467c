using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using SaveableSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The magic mirror: opens on touch, plays the line for the player's area, keeps count.</summary>
public class MagicMirrorTests : GameTest
{
    /// <summary>
    /// The mirror as a level holds it: its canvas images, trigger and script file, the areas (the
    /// player starts in Beach; Cave has no rules), and an object below the player that opens it on touch.
    /// </summary>
    static MagicMirrorController Mirror(Globals globals, string touchVariable = "")
    {
        var mirror = Scenes.Object("Magic Mirror", null, typeof(AudioSource)).AddComponent<MagicMirrorController>();
        var group = Scenes.Object("Mirror Elements", GameObject.Find("Canvas").transform, typeof(RectTransform), typeof(CanvasGroup));
        mirror.elementsGroup = group.GetComponent<CanvasGroup>();
        mirror.elementsGroup.alpha = 0;
        mirror.dadAndMustacheImage = Scenes.Object("Dad And Mustache", group.transform, typeof(Image)).GetComponent<Image>();
        mirror.justDadImage = Scenes.Object("Dad", group.transform, typeof(Image)).GetComponent<Image>();
        mirror.mustacheImage = Scenes.Object("Mustache", group.transform, typeof(Image)).GetComponent<Image>();
        mirror.textBox = globals.textBoxController;
        var expression = new MagicMirrorController.DadExpressionSpritesData { expressionStringId = "DAD",
            dadAndMustache = Scenes.Blank("Dad And Mustache"), onlyDad = Scenes.Blank("Only Dad"), onlyMustache = Scenes.Blank("Only Mustache") };
        mirror.expressionSpritesData = new List<MagicMirrorController.DadExpressionSpritesData> { expression };
        globals.dialogueEncyclopedia.mughotsActorNames.Add("DAD");
        globals.dialogueEncyclopedia.mughotsActorSprites.Add(expression.dadAndMustache);

        var areas = Scenes.Object("Mirror Areas");
        foreach (var (name, x) in new[] { ("Beach", 0), ("Cave", 20) })
        {
            var area = Scenes.Object(name, areas.transform);
            area.transform.position = new Vector2(x, 0);
            area.AddComponent<BoxCollider2D>().size = new Vector2(10, 10);
            area.GetComponent<BoxCollider2D>().isTrigger = true;
            var gizmo = area.AddComponent<AreaGizmo>();
            gizmo.AreaName = name;
            gizmo.genericSentenceEvery = 2;
        }
        var script = DialogueScene.Asset("mirror.txt");
        mirror.areaDialogues = new AreaDialoguesCollection { dialogueFile_ita = script, dialogueFile_eng = script,
            areaContainer = areas, trigger = mirror.gameObject.AddComponent<DialogueTrigger>() };

        var touch = Scenes.Object("Mirror Touch");
        touch.transform.position = new Vector2(0, -2);
        touch.AddComponent<BoxCollider2D>().isTrigger = true;
        touch.AddComponent<OpenMagicMirrorOnTouch>().globalVarName = touchVariable;
        return mirror;
    }

    static MagicMirrorController Build(string touchVariable = "")
    {
        MagicMirrorController mirror = null;
        DialogueScene.Build("npc.txt", g =>
        {
            g.player.GetComponent<PlayerMoveController>().Speed = 4;
            mirror = Mirror(g, touchVariable);
        });
        return mirror;
    }

    [Fact]
    public void TouchingTheMirrorPlaysTheAreaLineAndCountsItHeard()
    {
        var mirror = Build("mirror_touched");
        var player = Globals.Player;
        string scene = SceneManager.GetActiveScene().name;

        DialogueScene.Action("Move").Press(Vector2.down);
        Assert.True(EngineLoop.RunUntil(() => player.IsMagicMirrorMode, 5f));
        DialogueScene.Action("Move").Release();
        Assert.True(DialogueScene.LineDone("Beach one."));
        Assert.True(EngineLoop.RunUntil(() => mirror.elementsGroup.alpha == 1, 1f));
        Assert.Equal("Only Dad", mirror.justDadImage.sprite.name);
        Assert.True(Globals.Variables.GetBool("mirror_touched"));
        var progress = DialogueRelicsCollector.instance.GetProgressForScenes(new[] { scene });
        Assert.Equal((1, 7), (progress.first, progress.second));

        DialogueScene.Click();
        Assert.True(EngineLoop.RunUntil(() => !player.IsMagicMirrorMode, 3f));
        Assert.Equal(0, mirror.elementsGroup.alpha, 3);
        Assert.True(player.move.AllowMovement);

        // Its variable now set, the touch does not open the mirror again.
        Walk(Vector2.up, 0.8f);
        Walk(Vector2.down, 1f);
        Assert.False(player.IsMagicMirrorMode);
    }

    static void Walk(Vector2 direction, float seconds)
    {
        DialogueScene.Action("Move").Press(direction);
        EngineLoop.Run(seconds);
        DialogueScene.Action("Move").Release();
    }

    [Fact]
    public void AreaLinesFollowTheirGroupsAndTheMirrorKeepsItsPlace()
    {
        var mirror = Build();
        Assert.Equal(new[] { "B1", "B2" }, Lines(mirror, 2));
        // Leaving the scene saves the mirror's place; the next mirror built takes it up.
        var order = mirror.areaDialogues.scrambledGenericDialogueIndices.ToList();
        Object.Destroy(mirror.gameObject);
        EngineLoop.Step();
        EngineLoop.BuildScene(() => mirror = Mirror(Globals.instance()));
        EngineLoop.Step();
        Assert.Equal(order, mirror.areaDialogues.scrambledGenericDialogueIndices);

        // The first group waits on its last line until its condition holds, the last group loops,
        // and every 2 area lines comes a generic one, all generic ones before any repeats.
        var lines = Lines(mirror, 3);
        Globals.Variables.SetBool("gate_open", true);
        lines.AddRange(Lines(mirror, 6));
        Assert.Equal(new[] { "B2", "B2", "G", "B3", "B4", "G", "B4", "B4", "G" }, lines.Select(l => l.StartsWith("G") ? "G" : l));
        Assert.NotEqual(lines[2], lines[5]);

        // An area with no rules of its own uses the outside rules, as does being outside every
        // area; "[...]" means the mirror has nothing to say.
        Globals.Player.transform.position = new Vector2(20, 0);
        Assert.Equal(new[] { "OUT1" }, Lines(mirror, 1));
        Globals.Player.transform.position = new Vector2(50, 50);
        Assert.False(mirror.areaDialogues.SetDialogueToArea());
    }

    [Fact]
    public void ASaveInTheMirrorsSceneHoldsItsPlaceForContinue()
    {
        var mirror = Build();
        mirror.ForceOpenMirrorDialogue();
        Assert.True(DialogueScene.LineDone("Beach one."));
        SaveSystem.instance.Save();

        // Continue takes the mirrors from the file before the scene's mirror starts.
        Object.Destroy(mirror.gameObject);
        EngineLoop.Step();
        Globals.MagicMirrorsStates = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "save.json"))).ToObject<JsonSaveData>().magicMirrorsStates;
        EngineLoop.BuildScene(() => mirror = Mirror(Globals.instance()));
        EngineLoop.Step();
        Assert.Equal(new[] { "B2" }, Lines(mirror, 1));
    }

    /// <summary>The ids of the next lines the mirror plays, without their area.</summary>
    static List<string> Lines(MagicMirrorController mirror, int count)
    {
        return Enumerable.Range(0, count).Select(_ => mirror.areaDialogues.SetDialogueToArea()
            ? mirror.areaDialogues.trigger.GetDialogueStringID().Split(' ')[1] : null).ToList();
    }
}
