/*
 * Tests the dialogue system end to end through the static DialogueScene helpers. These build a
 * fresh game scene whose encyclopedia reads one script file from the Data folder beside this
 * source file, place NPCs with ordered conditions, and feed Click and Move input through the
 * player's PlayerInput. A typical test builds its scene, clicks to start or advance talk, and
 * waits with LineDone until the text box holds an exact string, since the text is revealed over
 * time. Other tests parse a script directly, follow choice branches and area triggers, and check
 * the per-scene play counts that the relic collector reports and that the collection saves and
 * loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Host;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// A game scene (with its text box) whose encyclopedia reads one script file for every language,
/// built under a fresh scene name, since relic records are kept per scene.
/// </summary>
public static class DialogueScene
{
    /// <summary>
    /// CallerFilePath fills source with the calling file's path at compile time, so the script is
    /// found beside that source whatever the working directory; the asset's name is the file name
    /// without its extension.
    /// </summary>
    public static TextAsset Asset(string file, [CallerFilePath] string source = "")
    {
        var asset = new TextAsset(File.ReadAllText(Path.Combine(Path.GetDirectoryName(source), "Data", file)));
        asset.name = Path.GetFileNameWithoutExtension(file);
        return asset;
    }

    /// <summary>
    /// Starts a new game and builds at spawn point 0 under a GUID-based scene name, so play counts
    /// recorded for one test's scene never carry into another. more runs inside the builder, so
    /// anything it adds is part of the scene, and 0.2 s is run before the globals are returned.
    /// </summary>
    public static Globals Build(string script, Action<Globals> more = null)
    {
        Globals.SetupNewGame();
        string scene = "Test " + Guid.NewGuid().ToString("N");
        SceneManager.SetActive(scene);
        PersistentManager.instance.targetSpawnPointIndex = 0;
        Globals globals = null;
        EngineLoop.BuildScene(() =>
        {
            globals = Scenes.BuildGameScene(Scenes.Data(scene), Vector2.zero);
            var encyclopedia = globals.dialogueEncyclopedia;
            // The same script fills all three language slots, so whichever language is set reads
            // it; only BOB gets a mugshot.
            encyclopedia.asset_ita = encyclopedia.asset_eng = encyclopedia.asset_ptbr = Asset(script);
            encyclopedia.mughotsActorNames = new List<string> { "BOB" };
            encyclopedia.mughotsActorSprites = new List<Sprite> { Scenes.Blank("Bob") };
            // The first test checks that this bottom inset of 4 is kept when a mugshot changes the
            // left padding.
            globals.textBoxController.textMeshPro.rectTransform.offsetMin = new Vector2(5, 4);
            more?.Invoke(globals);
        });
        EngineLoop.Run(0.2f);
        return globals;
    }

    /// <summary>An NPC the player can talk to, with its conditions in order.</summary>
    public static DialogueTrigger Npc(string name, Vector2 at, params Condition[] conditions)
    {
        // The unit box collider is what the player reaches when talking; the conditions are copied
        // in the order given.
        var npc = Scenes.Object(name);
        npc.transform.position = at;
        npc.AddComponent<BoxCollider2D>().size = Vector2.one;
        var trigger = npc.AddComponent<DialogueTrigger>();
        npc.AddComponent<DialogueCollection>().conditions = conditions.ToList();
        npc.AddComponent<TalkerActor>().IB_Prefab = Scenes.Object(name + " Indicator");
        return trigger;
    }

    /// <summary>
    /// Without a parameter the condition's type is None; with one it is ParamIsTrue on that
    /// variable. A null andThenDo becomes an empty event, so callers need not pass one.
    /// </summary>
    public static Condition When(string dialogueId, string parameter = null, UnityEvent andThenDo = null)
    {
        return new Condition
        {
            type = parameter == null ? ConditionType.None : ConditionType.ParamIsTrue,
            parameter = parameter,
            StrDialogueId = dialogueId,
            andThenDo = andThenDo ?? new UnityEvent(),
            andDecidingDialogueMode = false,
        };
    }

    /// <summary>
    /// The action is looked up on the current player at each call, so it still works after a scene
    /// brings in a new player.
    /// </summary>
    public static InputAction Action(string name) => Globals.Player.GetComponent<PlayerInput>().actions.FindAction(name);

    /// <summary>
    /// Press and release each get their own step, so one call is seen as exactly one click.
    /// </summary>
    public static void Click()
    {
        Action("Click").Press();
        EngineLoop.Step();
        Action("Click").Release();
        EngineLoop.Step();
    }

    /// <summary>
    /// This is the raw text, tags included; hidden letters sit inside a fully transparent colour
    /// tag, so an exact match in LineDone means the whole line is revealed.
    /// </summary>
    public static string Text => Globals.TextBoxController.textMeshPro.text;

    /// <summary>The text as the player sees it: tags and letters not shown yet dropped.</summary>
    public static string Shown => Regex.Replace(Regex.Replace(Text, "<color=#00000000>.*?</color>", ""), "<.*?>", "");

    /// <summary>
    /// Returns false on a 10 s timeout instead of throwing, so the caller's Assert.True reports the
    /// failure.
    /// </summary>
    public static bool LineDone(string text) => EngineLoop.RunUntil(() => Text == text, 10f);
}

/// <summary>Talking to an NPC, dialogue areas and the parsing rules of the script files.</summary>
public class DialogueTests : GameTest
{
    [Fact]
    public void TalkingToAnNpcShowsItsLinesLetterByLetterWithMugshotsAndFiresTheFinishEvent()
    {
        // Counts calls of the event attached to BOB_HELLO, which fires when that dialogue ends.
        int finished = 0;
        var done = new UnityEvent();
        done.AddListener(() => finished++);
        // Bob has no prompt to show when a new line waits for the player.
        var globals = DialogueScene.Build("npc.txt", g =>
            DialogueScene.Npc("Bob", new Vector2(0, -1), DialogueScene.When("BOB_AGAIN", "met_bob"), DialogueScene.When("BOB_HELLO", null, done)).GetComponent<TalkerActor>().IB_Prefab = null);
        var textBox = globals.textBoxController;

        // BOB_AGAIN comes first but needs met_bob, which is not set yet, so this click plays
        // BOB_HELLO; "Hi t" is caught partway through the reveal.
        DialogueScene.Click();
        Assert.False(globals.player.move.AllowMovement);
        Assert.True(EngineLoop.RunUntil(() => DialogueScene.Shown == "Hi t"));
        Assert.Equal("Bob", textBox.mugshot.sprite.name);
        Assert.True(textBox.mugshot.enabled);
        Assert.True(DialogueScene.LineDone("Hi there."));
        // The text makes room for the mugshot and keeps its own bottom inset.
        Assert.Equal(new Vector2(textBox.PaddingWithMugshot, 4), textBox.textMeshPro.rectTransform.offsetMin);
        EngineLoop.Step();
        // met_bob is set while BOB_HELLO plays, which makes BOB_AGAIN the dialogue chosen on the
        // next talk.
        Assert.True(Globals.Variables.GetBool("met_bob"));

        DialogueScene.Click();
        // The second line has no mugshot and keeps its bold tag in the raw text; the finish event
        // has not fired yet.
        Assert.True(DialogueScene.LineDone("Nice <b>day</b>."));
        Assert.False(textBox.mugshot.enabled);
        Assert.Equal(0, finished);

        DialogueScene.Click();
        Assert.Equal(1, finished);
        // A second is run so the box can hide and movement can return before they are checked.
        EngineLoop.Run(1f);
        Assert.False(textBox.isShown);
        Assert.True(globals.player.move.AllowMovement);

        // With met_bob true the first condition now applies and BOB_AGAIN plays.
        DialogueScene.Click();
        Assert.True(DialogueScene.LineDone("Hello again, True."));
    }

    [Fact]
    public void ScriptFilesParseIntoDialoguesLinesAndActions()
    {
        // Parses the file directly with no scene; the keys come out in the order the dialogues
        // appear in the file.
        var dialogues = DialogueEncyclopedia.GenerateDialogues(DialogueScene.Asset("parse.txt"));
        Assert.Equal(new[] { "MANY", "WATER", "NOT_WATER", "UNKNOWN_TAG" }, dialogues.Keys);

        var many = dialogues["MANY"];
        Assert.Equal(2, many.Lines.Count);
        Assert.Equal(new[] { "BOB", "ALICE" }, many.Actors);
        Assert.Equal("We speak together.and this continues", many.Lines[0].GetPlainText());
        // Five actions come from the first line, and the AUTO at the end is what makes IsAuto
        // true.
        Assert.Equal(new[] { "LINE", "WAIT", "LINE", "LINE", "AUTO" }, many.Lines[0].Actions.Select(a => a.type));
        Assert.True(Dialogue.Line.IsAuto(many.Lines[0].Actions));
        Assert.Equal("...Hmm.", many.Lines[1].GetPlainText());
        // The choices are read from the last action of the second line.
        Assert.Equal(new[] { "Go on", "Stop" }, many.Lines[1].Actions.Last().GetChoices());

        // The water speaker "N" is translated; an actor whose name merely holds "N_" is not.
        Assert.Equal("Bbºbo bºbbºuºlbºuº", dialogues["WATER"].Lines[0].GetPlainText());
        Assert.Equal("Hello", dialogues["NOT_WATER"].Lines[0].GetPlainText());
        // An unknown tag is dropped with a warning; the rest of the line stays.
        Assert.Equal("Hi  there", dialogues["UNKNOWN_TAG"].Lines[0].GetPlainText());
    }

    [Fact]
    public void ChoicesBranchToTheChosenDialogue()
    {
        // With choiceCount 2, the first choice leads to BOB_YES and the second to BOB_NO.
        var ask = DialogueScene.When("BOB_ASK");
        ask.choiceCount = 2;
        ask.choicesDialogues = new List<Condition> { DialogueScene.When("BOB_YES"), DialogueScene.When("BOB_NO") };
        var globals = DialogueScene.Build("npc.txt", g => DialogueScene.Npc("Bob", new Vector2(0, -1), ask));
        // The highlighted choice is wrapped in a colour tag built from colorWhenSelected as RGBA
        // hex, so finding that tag shows which choice is selected.
        string selected = "<color=#" + ColorUtility.ToHtmlStringRGBA(globals.textBoxController.colorWhenSelected) + ">";

        DialogueScene.Click();
        // Yes starts selected; one step of moving right moves the highlight to No.
        Assert.True(EngineLoop.RunUntil(() => DialogueScene.Shown.EndsWith("> Yes  > No  ")));
        Assert.Contains(selected + "> Yes", DialogueScene.Text);
        DialogueScene.Action("Move").Press(Vector2.right);
        EngineLoop.Step();
        DialogueScene.Action("Move").Release();
        Assert.Contains(selected + "> No", DialogueScene.Text);
        Assert.DoesNotContain(selected + "> Yes", DialogueScene.Text);

        // The two clicks go from the choice to BOB_NO, whose line is "Fine.".
        DialogueScene.Click();
        DialogueScene.Click();
        Assert.True(DialogueScene.LineDone("Fine."));
    }

    [Fact]
    public void TagsRunTheirActions()
    {
        var globals = DialogueScene.Build("npc.txt", g => DialogueScene.Npc("Bob", new Vector2(0, -1), DialogueScene.When("TAGS")));
        var overlay = globals.ScreenOverlay;
        // Taken before the dialogue starts, so the one heart the script adds can be counted.
        int hearts = globals.player.life.total;

        DialogueScene.Click();
        // The colour tags in the script appear in the raw text as full RGBA hex colours.
        Assert.True(DialogueScene.LineDone("<color=#FF0000FF>Red<color=#FFFFFFFF> text."));
        Assert.Equal("Bob", globals.textBoxController.mugshot.sprite.name);
        // [SCREEN colour alpha fadeIn fadeOut]: the overlay fades in at once, then out again.
        Assert.True(EngineLoop.RunUntil(() => overlay.color == Color.white, 0.2f));
        // After 0.35 s the overlay's alpha is back to 0, and after another 0.2 s the total life
        // has grown by one.
        EngineLoop.Run(0.35f);
        Assert.Equal(0f, overlay.color.a);
        EngineLoop.Run(0.2f);
        Assert.Equal(hearts + 1, globals.player.life.total);

        // An unknown colour is the normal one; a screen colour alone fades in fully over 0.1 s.
        DialogueScene.Click();
        Assert.True(DialogueScene.LineDone("<color=#FFFFFFFF>Plain."));
        Assert.True(EngineLoop.RunUntil(() => overlay.color == Color.black, 0.2f));
    }

    [Fact]
    public void WalkingIntoADialogueAreaStartsItsDialogue()
    {
        var calls = new List<string>();
        DialogueScene.Build("npc.txt", g =>
        {
            // At speed 4, walking down from the origin reaches the 4-wide area 2 units below well
            // within the 5 s wait.
            g.player.GetComponent<PlayerMoveController>().Speed = 4;
            var area = Scenes.Object("Warning Area");
            area.transform.position = new Vector2(0, -2);
            var box = area.AddComponent<BoxCollider2D>();
            box.size = new Vector2(4, 1);
            box.isTrigger = true;
            area.AddComponent<DialogueTrigger>().StrDialogueId = "AREA_WARN";
            var onCollision = area.AddComponent<TriggerDialogueOnCollision>();
            (onCollision.beforeTriggered = new UnityEvent()).AddListener(() => calls.Add("before"));
            (onCollision.afterTriggered = new UnityEvent()).AddListener(() => calls.Add("after"));
            (onCollision.afterCompletion = new UnityEvent()).AddListener(() => calls.Add("completed"));
        });

        DialogueScene.Action("Move").Press(Vector2.down);
        // Walks down until the first event fires, then stops.
        Assert.True(EngineLoop.RunUntil(() => calls.Count > 0, 5f));
        DialogueScene.Action("Move").Release();
        Assert.True(DialogueScene.LineDone("Stop!"));
        // before and after both fire as the dialogue starts, while completed waits for the click
        // that ends it.
        Assert.Equal(new[] { "before", "after" }, calls);

        DialogueScene.Click();
        Assert.Equal(new[] { "before", "after", "completed" }, calls);
    }

    [Fact]
    public void NpcCollectionsLimitPlaysAndKeepTheirCounts()
    {
        var once = DialogueScene.When("BOB_HELLO");
        // A maximum of one play lets BOB_HELLO run once; after that the collection moves on to
        // BOB_NO.
        once.maximumReproduceCount = 1;
        DialogueCollection collection = null;
        DialogueScene.Build("npc.txt", g => collection = DialogueScene.Npc("Bob", new Vector2(0, -1), once, DialogueScene.When("BOB_NO")).GetComponent<DialogueCollection>());
        string[] scene = { SceneManager.GetActiveScene().name };
        // Progress gives (played, total) for this scene: two conditions, none played yet.
        Assert.Equal((0, 2), Progress(scene));

        DialogueScene.Click();
        Assert.True(DialogueScene.LineDone("Hi there."));
        DialogueScene.Click();
        Assert.True(DialogueScene.LineDone("Nice <b>day</b>."));
        DialogueScene.Click();
        Assert.Equal((1, 2), Progress(scene));
        Assert.Equal("BOB_NO", collection.GetCorrectDialogue(false).name);
        Assert.True(collection.isThereNewDialogue());
        // Serialised now, so the JSON holds the play count reached during this visit.
        var saved = Newtonsoft.Json.Linq.JToken.FromObject(collection.GetSaveStructObject());

        // In a later visit the saved play count holds the NPC to its other line.
        DialogueScene.Build("npc.txt", g => collection = DialogueScene.Npc("Bob", new Vector2(0, -1), once, DialogueScene.When("BOB_NO")).GetComponent<DialogueCollection>());
        // The same condition object is reused, so its count is reset by hand; only the loaded save
        // holds it to one play, which is why "Fine." plays.
        once.reproducedCount = 0;
        collection.LoadFromObject(saved, "1.0");
        DialogueScene.Click();
        Assert.True(DialogueScene.LineDone("Fine."));
    }

    /// <summary>
    /// Reads the collector's progress for the given scenes as a tuple of first and second, for
    /// example (1, 2) after one of two dialogues has played.
    /// </summary>
    static (int, int) Progress(string[] scenes)
    {
        var progress = DialogueRelicsCollector.instance.GetProgressForScenes(scenes);
        return (progress.first, progress.second);
    }
}
