/*
 * Plays the game's cutscenes in scenes loaded through the scene loader and checks how their
 * dialogue, actors, effects and endings play out. CutsceneTest loads a fresh scene per call,
 * points the dialogue encyclopedia at one script and keeps the variables between calls. It also
 * gives helpers to place actors, walkers and target points, wrap actions as events, and wait for
 * or click past lines. The test classes wire each cutscene component's references in the build
 * callback. They then step through the lines, checking positions, animations, whether the player
 * is held (Free), the variables set and any scene change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

/// <summary>
/// A game scene entered through the scene loader (so its entry fades in as after a load), whose
/// encyclopedia reads one cutscene script.
/// </summary>
public abstract class CutsceneTest : GameTest
{
    /// <summary>
    /// Set by the builder on every Scene call; player reads through it, so both are usable only
    /// after the first Scene.
    /// </summary>
    protected Globals globals;
    protected PlayerMainController player => globals.player;

    /// <summary>
    /// The game is reset once per test, so later Scene calls within the same test keep the
    /// variables.
    /// </summary>
    protected CutsceneTest() => Globals.SetupNewGame();

    /// <summary>Loads a new scene built by build; a later call is a later visit, with the variables kept.</summary>
    protected void Scene(string script, Action<Globals> build)
    {
        // A new random name each call registers a new builder and forces a real load, even when
        // the same script is loaded twice.
        var data = Scenes.Data("Cutscene " + Guid.NewGuid().ToString("N"));
        EngineLoop.SceneBuilders[data.sceneName] = () =>
        {
            globals = Scenes.BuildGameScene(data, Vector2.zero);
            var encyclopedia = globals.dialogueEncyclopedia;
            // All three language assets use the same script; a null script leaves the encyclopedia
            // as built.
            if (script != null) encyclopedia.asset_ita = encyclopedia.asset_eng = encyclopedia.asset_ptbr = DialogueScene.Asset("Cutscenes/" + script);
            build(globals);
        };
        // The current scene is set to another scene before loading, so the load starts from
        // somewhere else.
        PersistentManager.instance.actualSceneData = Scenes.Data("Before");
        SceneLoader.instance.LoadScene(data, 0, Color.black);
        // Two steps let the load start and the builder run before the caller reads globals.
        EngineLoop.Step();
        EngineLoop.Step();
    }

    protected static GameObject Actor(string name, float x, float y, params Type[] components)
    {
        var go = Scenes.Object(name, null, components);
        go.transform.position = new Vector2(x, y);
        return go;
    }

    /// <summary>An actor with its walk animation, off until a move turns it on.</summary>
    protected static GameObject Walker(string name, float x, float y, Transform parent = null, bool active = true)
    {
        // The walk animation starts disabled with one blank sprite named after the actor; cutscene
        // moves enable it. Passing active false hides a variant, such as a facing-down body, until
        // the cutscene shows it.
        var go = Actor(name, x, y, typeof(SpriteRenderer));
        go.transform.SetParent(parent);
        go.SetActive(active);
        var anim = go.AddComponent<EasySpriteAnimation>();
        anim.sprites = new List<Sprite> { Scenes.Blank(name + " Walk") };
        anim.enabled = false;
        return go;
    }

    protected static Transform Point(string name, float x, float y) => Actor(name, x, y).transform;

    /// <summary>
    /// Wraps one action as a UnityEvent, which is the form the cutscene hooks take.
    /// </summary>
    protected static UnityEvent Event(UnityAction action)
    {
        var e = new UnityEvent();
        e.AddListener(action);
        return e;
    }

    protected static bool Line(string text) => DialogueScene.LineDone(text);

    /// <summary>Waits for the line, then clicks past it.</summary>
    protected static void Read(string text)
    {
        // On failure, the message shows both the expected line and the text on screen.
        Assert.True(Line(text), "expected line: " + text + ", shown: " + DialogueScene.Text);
        DialogueScene.Click();
    }

    /// <summary>Walks stop once within 0.05 of their point.</summary>
    protected static void Near(float x, float y, Transform t) => Assert.InRange(Vector2.Distance(new Vector2(x, y), t.position), 0f, 0.06f);

    /// <summary>
    /// The player is free only when no cutscene holds them and movement is allowed.
    /// </summary>
    protected bool Free => !player.isCutsceneMode && player.move.AllowMovement;
}

public class CutsceneInGameTests : CutsceneTest
{
    /// <summary>Saladino up the path, with the volcano's arrival cutscene starting with the scene.</summary>
    static GameObject Volcano()
    {
        var saladino = Walker("Saladino", 3, 5);
        saladino.AddComponent<DialogueTrigger>().StrDialogueId = "VOLCANO_START";
        // The cutscene starts with the scene, uses (9, 2) as its conversation point and sets
        // volcano_start_done to true when it ends.
        var cutscene = saladino.AddComponent<VolcanoStartCutscene>();
        cutscene.StartCutsceneOnStart = true;
        cutscene.conversationPoint = Point("Conversation Point", 9, 2);
        cutscene.TurnVariable = new VariableChangerAttribute { VariableName = "volcano_start_done", VariableValue = "true" };
        return saladino;
    }

    [Fact]
    public void VolcanoArrivalWalksBothOverTalksThenSetsItsVariableAndFreesThePlayer()
    {
        GameObject saladino = null;
        Scene("ingame.txt", g => saladino = Volcano());

        // During the entry fade the walker has not moved yet, and it must start down within the
        // next 0.5 s.
        EngineLoop.Run(0.9f);
        Assert.Equal(5f, saladino.transform.position.y);
        Assert.True(EngineLoop.RunUntil(() => saladino.transform.position.y < 5f, 0.5f));
        Assert.True(player.isCutsceneMode);
        Assert.True(EngineLoop.RunUntil(() => Line("The volcano, at last."), 3f));
        // The walker stops at the conversation point's height with its x unchanged.
        Assert.Equal(new Vector3(3, 2), saladino.transform.position);
        // Facing Saladino from the walk's callback restarts a move from where the body last was, so
        // the player stops one frame short of the point.
        Assert.InRange(player.transform.position.y, 1.9f, 2f);
        Assert.True(player.move.DirectionEquals(Direction.Right));
        // The variable is set only once the line is clicked past.
        Assert.False(Globals.Variables.GetBool("volcano_start_done"));

        DialogueScene.Click();
        Assert.True(Globals.Variables.GetBool("volcano_start_done"));
        Assert.True(Free);
    }

    [Fact]
    public void CutscenesThatStartWithTheSceneHoldThePlayerPastTheEntrysEnd()
    {
        Scene(null, g =>
        {
            var cutscene = Actor("Beach Cutscene", 0, 0).AddComponent<Beach_Cutscene01>();
            (cutscene.firstSpriteAnimation, cutscene.ladySpriteRenderer) = (Walker("Lady Waking", 2, 1).GetComponent<EasySpriteAnimation>(), Actor("Lady", 2, 1, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
        });
        // The entry ends at about 1.1 s; the beach's animation ends at 3 s, the volcano's line opens at about 2.3 s.
        EngineLoop.Run(1.5f);
        // At 1.5 s the beach cutscene still holds the player; the second visit below must hold the
        // player at 1.5 s for the volcano's line too.
        Assert.False(Free);
        Scene("ingame.txt", g => Volcano());
        EngineLoop.Run(1.5f);
        Assert.False(Free);
    }

    [Fact]
    public void TeaserDemoEndingTalksLightsUpThenChangesScene()
    {
        GameObject staticEffect = null, light1 = null, light2 = null;
        Scene("ingame.txt", g =>
        {
            var go = Actor("Teaser Cutscene", 0, 3, typeof(DialogueTrigger));
            // The scene changer leads to "Teaser End" with a 1 s blackout once the three dialogues
            // are done.
            var changer = go.AddComponent<SceneChanger>();
            changer.sceneData = Scenes.Data("Teaser End");
            changer.BlackoutTime = 1;
            staticEffect = Actor("Static Effect", 0, 0);
            light1 = Actor("Light 1", 0, 0);
            light2 = Actor("Light 2", 0, 0, typeof(SpriteRenderer));
            var cutscene = go.AddComponent<TeaserDemoCutscene>();
            cutscene.StartCutsceneOnStart = true;
            (cutscene.sceneChanger, cutscene.staticEffect_Object, cutscene.light1_Object, cutscene.light2_Object) = (changer, staticEffect, light1, light2);
            cutscene.dialogueIds = new List<string> { "TEASER_1", "TEASER_2", "TEASER_3" };
        });

        // The static, the first light and the second light all start hidden; the first line turns
        // on the first two, and the second line turns on the second light.
        Assert.False(staticEffect.activeSelf || light1.activeSelf || light2.activeSelf);
        Read("Is anyone there?");
        Assert.True(staticEffect.activeSelf && light1.activeSelf && !light2.activeSelf);
        EngineLoop.Run(0.9f);
        // 0.9 s after the first line, the next line has not yet appeared.
        Assert.DoesNotContain("light", DialogueScene.Text);
        Read("A light!");
        Assert.True(light2.activeSelf);
        // The light fades in over two seconds while the last line comes after one.
        Assert.True(Line("To be continued."));
        var light = light2.GetComponent<SpriteRenderer>();
        // The second light is still fading in, past half but not full, when the last line shows.
        Assert.InRange(light.color.a, 0.5f, 0.95f);
        DialogueScene.Click();
        EngineLoop.Run(1f);
        Assert.Equal(1f, light.color.a);
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Teaser End", 3f));
    }

    [Fact]
    public void VideoAspectRatioFollowsTheVideoOnceItIsPrepared()
    {
        var go = Scenes.Object("Video", null, typeof(RectTransform), typeof(AspectRatioFitter));
        var video = go.AddComponent<VideoPlayer>();
        go.AddComponent<VideoAspectRatioHandler>();
        // 1440 by 1080 gives 4/3, about 1.3333, once the player is prepared.
        video.clip = new VideoClip { length = 3, width = 1440, height = 1080 };
        EngineLoop.Run(0.1f);
        Assert.Equal(4f / 3f, go.GetComponent<AspectRatioFitter>().aspectRatio, 4);
    }
}

public class CutsceneSceneTests : CutsceneTest
{
    [Fact]
    public void BeachIntroPlaysOnceThenFreesThePlayer()
    {
        GameObject waking = null, beach = null;
        SpriteRenderer lady = null;
        // Each call is a new visit to the beach with the variables kept, so the second visit finds
        // the cutscene already complete.
        void Beach() => Scene(null, g =>
        {
            waking = Walker("Lady Waking", 2, 1);
            lady = Actor("Lady", 2, 1, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            lady.enabled = false;
            beach = Actor("Beach Cutscene", 0, 0);
            var cutscene = beach.AddComponent<Beach_Cutscene01>();
            (cutscene.firstSpriteAnimation, cutscene.ladySpriteRenderer) = (waking.GetComponent<EasySpriteAnimation>(), lady);
        });
        Beach();
        Assert.True(player.isCutsceneMode);
        // At 2.6 s the waking animation still plays with the lady hidden; by 3.2 s the waking
        // actor is gone, the lady is shown, the player is free and the completion variable is set.
        EngineLoop.Run(2.6f);
        Assert.True(waking.GetComponent<EasySpriteAnimation>().enabled && !lady.enabled);
        EngineLoop.Run(0.6f);
        Assert.True(!waking.activeSelf && lady.enabled && Free);
        Assert.True(Globals.Variables.GetBool("beachCutscene01_complete"));

        Beach();
        EngineLoop.Run(1.2f);
        // On the second visit everything is in its end state within 1.2 s, and the cutscene object
        // has turned itself off.
        Assert.True(!waking.activeSelf && lady.enabled && !beach.activeSelf && Free);
    }

    [Fact]
    public void DesertCityArrivalTalksWithTheCrabsActingThenRestoresThePlayer()
    {
        DesertCity_Cutscene1 cutscene = null;
        CrabAnimatorUpdater[] crabs = null;
        Animator crabsAnimator = null;
        float speed = 0;
        Scene("desert_city.txt", g =>
        {
            // The player's normal speed is read before the cutscene halves it, which the first
            // assert checks.
            speed = g.player.GetComponent<PlayerMoveController>().Speed;
            var go = Actor("Saladino", 0, 6);
            cutscene = go.AddComponent<DesertCity_Cutscene1>();
            cutscene.saladinoFacingUp = Walker("Saladino Up", 0, 6, go.transform);
            cutscene.saladinoFacingDown = Walker("Saladino Down", 0, 6, go.transform, false);
            cutscene.dialogueTrigger = Actor("Saladino Talk", 0, 6, typeof(DialogueTrigger)).GetComponent<DialogueTrigger>();
            cutscene.saladinoStopPoint1 = Point("Stop 1", 0, 3);
            cutscene.narwhallaStopPoint = Point("Narwhalla Stop", 0, 2);
            cutscene.saladinoStopPoint2 = Point("Stop 2", 2, 3);
            crabsAnimator = Actor("Crabs", 3, 3, typeof(Animator)).GetComponent<Animator>();
            // Two crabs under one shared animator start facing down-right and left.
            crabs = Enumerable.Range(0, 2).Select(_ => Scenes.Object("Crab", crabsAnimator.transform, typeof(Animator)).AddComponent<CrabAnimatorUpdater>()).ToArray();
            (crabs[0].facing, crabs[1].facing) = (CrabAnimatorUpdater.FACING.DOWN_RIGHT, CrabAnimatorUpdater.FACING.LEFT);
            cutscene.crabsCollectiveAnimator = crabsAnimator;
            // The dialogue hooks call the cutscene's own steps: turn the crabs, jump to the
            // walker, jump back, end.
            cutscene.after_Salute = Event(cutscene.TurnCrabsTowardNarwhalla);
            cutscene.after_DopoCheSiGirano = Event(cutscene.CrabsJumpToSaladino);
            cutscene.after_DopoEssersiAvvicinati = Event(cutscene.CrabsJumpBack);
            cutscene.after_DopoAverRaggiuntoNarwhalla = Event(cutscene.EndCutsene);
        });
        // Reads the crab animator's "Facing" float that the cutscene writes.
        float Facing(int crab) => crabs[crab].GetComponent<Animator>().GetFloat("Facing");

        Assert.Equal(speed / 2, player.move.Speed);
        Assert.True(Line("Welcome to the city."));
        Near(0, 3, cutscene.transform);
        DialogueScene.Click();
        EngineLoop.Step();
        // The crab facing down-right turns down for the glare; all frown.
        Assert.Equal(new[] { 0f, 6f }, new[] { Facing(0), Facing(1) });
        Assert.Equal(CrabAnimatorUpdater.EXPRESSION.ANGRY, crabs[1].expression);
        Read("Do not mind the crabs.");
        // After the next line only the first crab's facing changes, the second crab smiles and the
        // shared animator's Jump flag is set.
        Assert.Equal(new[] { 1f, 6f }, new[] { Facing(0), Facing(1) });
        Assert.Equal(CrabAnimatorUpdater.EXPRESSION.SMILE, crabs[1].expression);
        Assert.True(crabsAnimator.GetBool("Jump"));
        Read("They like you already.");
        Assert.True(Line("Let us go in."));
        // Before the last line the facing-down body replaces the facing-up one at the second stop
        // point.
        Assert.True(cutscene.saladinoFacingDown.activeSelf && !cutscene.saladinoFacingUp.activeSelf);
        Near(2, 3, cutscene.transform);
        Assert.False(Globals.Variables.GetBool("desertCityCutscene01_complete"));

        DialogueScene.Click();
        EngineLoop.Run(0.5f);
        // Half a second after the last click the player is free at normal speed and the completion
        // variable is set.
        Assert.True(Free && player.move.Speed == speed && Globals.Variables.GetBool("desertCityCutscene01_complete"));
    }

    /// <summary>The desert city's exit: the cutscene's trigger across the player's way up, inside the
    /// collection that shows it until it is complete (or alone), with the arrival's cutscene already played.</summary>
    DesertCity_Cutscene2 DesertExit(bool inCollection = true)
    {
        DesertCity_Cutscene2 cutscene = null;
        // The arrival cutscene counts as already played before this scene loads.
        Globals.Variables.SetBool("desertCityCutscene01_complete", true);
        Scene("desert_city.txt", g =>
        {
            // A speed of 4 makes the cutscene's halving visible as 2.
            g.player.GetComponent<PlayerMoveController>().Speed = 4;
            // A 4 by 1 trigger at y = 1.5 lies across the player's path up from the origin.
            var go = Actor("Exit Cutscene", 0, 1.5f, typeof(DialogueTrigger));
            var box = go.AddComponent<BoxCollider2D>();
            (box.size, box.isTrigger) = (new Vector2(4, 1), true);
            cutscene = go.AddComponent<DesertCity_Cutscene2>();
            cutscene.saladinoCutscene1Container = Actor("Arrival Cutscene", 0, 0).AddComponent<DesertCity_Cutscene1>();
            cutscene.saladinoContainer = Actor("Saladino", -2, 4).transform;
            cutscene.saladinoFacingUp = Walker("Saladino Up", -2, 4, cutscene.saladinoContainer);
            cutscene.saladinoFacingDown = Walker("Saladino Down", -2, 4, cutscene.saladinoContainer, false);
            // The walker's container starts hidden until the cutscene shows it.
            cutscene.saladinoContainer.gameObject.SetActive(false);
            cutscene.saladinoFacingRightSprite = Scenes.Blank("Saladino Right");
            cutscene.dialogueTrigger = go.GetComponent<DialogueTrigger>();
            cutscene.saladinoStopPoint1 = Point("Stop 1", -1, 2.5f);
            cutscene.narwhallaStopPoint = Point("Narwhalla Stop", 0, 2.5f);
            cutscene.saladinoStopPoint2 = Point("Stop 2", -1, 6);
            cutscene.after_Aspetta = Event(cutscene.SaladinoVaVersoNarwhalla);
            cutscene.after_HaiOttenuto = Event(cutscene.EvaluateIfSkippingTheLastDialogue);
            cutscene.after_VaVia = Event(cutscene.SaladinoGoesAway);
            // Without the collection, the cutscene object sits directly in the scene.
            if (!inCollection) return;
            var collection = Actor("Exit State", 0, 0).AddComponent<GameObjectChildrenCollection>();
            go.transform.SetParent(collection.transform);
            // The collection shows its children only while desertCityCutscene02_complete is false.
            collection.conditions.Add(new GameObjectChildrenCollection.ChildrenCondition { type = ConditionType.ParamIsFalse, parameter = "desertCityCutscene02_complete" });
        });
        EngineLoop.RunUntil(() => !SceneLoader.isLoading, 2f);
        // Moving up holds until the trigger puts the player in cutscene mode, then releases;
        // neither wait is asserted here.
        DialogueScene.Action("Move").Press(Vector2.up);
        EngineLoop.RunUntil(() => player.isCutsceneMode, 3f);
        DialogueScene.Action("Move").Release();
        return cutscene;
    }

    [Fact]
    public void DesertCityDepartureWalksSaladinoOverAndAwayAfterHisLastWords()
    {
        var cutscene = DesertExit();
        var saladino = cutscene.saladinoContainer;
        Assert.True(saladino.gameObject.activeSelf && player.move.Speed == 2);
        Read("Wait!");
        Assert.True(Line("You got it, then."));
        Near(-1, 2.5f, saladino);
        // The facing-up renderer is given the facing-right sprite while the walker talks at the
        // first stop.
        Assert.Equal("Saladino Right", cutscene.saladinoFacingUp.GetComponent<SpriteRenderer>().sprite.name);
        Assert.True(player.move.DirectionEquals(Direction.Left));
        DialogueScene.Click();
        Assert.True(Line("One more thing."));
        Assert.True(cutscene.saladinoFacingDown.activeSelf);
        // The dialogue actor BOB resolves to the facing-down body once it is shown.
        Assert.Same(cutscene.saladinoFacingDown, cutscene.dialogueTrigger.GetActorGameObject("BOB"));
        DialogueScene.Click();
        Assert.True(EngineLoop.RunUntil(() => !saladino.gameObject.activeSelf, 5f));
        Near(-1, 6, saladino);
        // Afterwards speed is back to 4 and the departure's completion variable is set.
        Assert.True(Free && player.move.Speed == 4 && Globals.Variables.GetBool("desertCityCutscene02_complete"));
        // The collection hides the finished cutscene.
        Assert.False(cutscene.gameObject.activeSelf);
    }

    [Fact]
    public void DesertCityDepartureSkipsTheLastWordsAndDoesNothingOnceComplete()
    {
        // With this variable set, the departure skips its last words: the facing-down body never
        // appears and the walker leaves after the second line.
        Globals.Variables.SetBool("desertCity_talkedToAtLeastOneNPC", true);
        var cutscene = DesertExit();
        Read("Wait!");
        Read("You got it, then.");
        EngineLoop.Run(1.5f);
        Assert.False(cutscene.saladinoFacingDown.activeSelf);
        Assert.True(EngineLoop.RunUntil(() => !cutscene.saladinoContainer.gameObject.activeSelf, 5f));
        Assert.True(Free);

        // A completed departure that is still in the scene takes itself away when walked into.
        cutscene = DesertExit(inCollection: false);
        // The second visit keeps the completion variable from the first run, so the lone cutscene
        // and its walker end up hidden and the player stays free.
        Assert.True(!cutscene.gameObject.activeSelf && !cutscene.saladinoContainer.gameObject.activeSelf && Free);
    }
}

public class CutsceneActorTests : CutsceneTest
{
    [Fact]
    public void AnNpcSentOffAfterItsDialogueWalksPastThePlayerAndDisappears()
    {
        ActorMover mover = null;
        Scene("ingame.txt", g =>
        {
            // The MOVER_BYE line's event calls the mover, which is assigned below; the lambda
            // reads it only when the line ends.
            var npc = DialogueScene.Npc("Bob", new Vector2(0, -1));
            npc.GetComponent<DialogueCollection>().conditions.Add(DialogueScene.When("MOVER_BYE", null, Event(() => mover.MoveOfOffsetAndDisappear(0))));
            npc.gameObject.AddComponent<SpriteRenderer>();
            npc.gameObject.AddComponent<EasySpriteAnimation>().sprites = new List<Sprite> { Scenes.Blank("Bob Walk") };
            mover = npc.gameObject.AddComponent<ActorMover>();
            // One move of (4, 0) from (0, -1) ends at (4, -1); the depth of 0.5 set below must
            // survive the move.
            mover.inputVectors = new List<Vector2> { new Vector2(4, 0) };
            npc.transform.position = new Vector3(0, -1, 0.5f);
        });
        EngineLoop.RunUntil(() => !SceneLoader.isLoading, 2f);

        DialogueScene.Click();
        Read("I will be going.");
        Assert.True(mover.gameObject.activeSelf);
        // Passing close by, the walker makes the player step up out of its way.
        Assert.True(EngineLoop.RunUntil(() => !mover.gameObject.activeSelf, 2f));
        Near(4, -1, mover.transform);
        // The walk keeps the walker's depth.
        Assert.Equal(0.5f, mover.transform.position.z);
        // The player, starting at the origin, has stepped up to (0, 1) and faces down toward the
        // path.
        Near(0, 1, player.transform);
        Assert.True(player.move.DirectionEquals(Direction.Down));
        Assert.True(Free);
    }

    [Fact]
    public void AnAnimationEventMoveFreesThePlayerOnlyIfItBlockedHim()
    {
        EasyAnimationActions crab = null;
        Scene(null, g => crab = Walker("Crab", 2, 2).AddComponent<EasyAnimationActions>());
        EngineLoop.RunUntil(() => !SceneLoader.isLoading, 2f);
        // Stands in for an animation event that passes its move as one text argument.
        var onFrame = new UnityEvent<string>();
        onFrame.AddListener(crab.MoveByOffset);

        // From (2, 2) the crab ends at (5, 1), so the offsets 30 and -10 move it by 3 and -1. The
        // move still holds the player at 0.3 s and releases them by 0.6 s.
        onFrame.Invoke("30 -10 500 true");
        Assert.True(player.isCutsceneMode);
        Assert.True(crab.GetComponent<EasySpriteAnimation>().enabled);
        EngineLoop.Run(0.3f);
        Assert.False(Free);
        EngineLoop.Run(0.3f);
        Near(5, 1, crab.transform);
        Assert.True(Free);

        // A move that does not block the player leaves a cutscene's hold on the player alone.
        player.SetCutsceneMode(true);
        // This moves the crab up by one unit; with false it leaves the cutscene mode set above in
        // place.
        onFrame.Invoke("0 10 200 false");
        EngineLoop.Run(0.3f);
        Near(5, 2, crab.transform);
        Assert.True(player.isCutsceneMode);
    }
}

public class CutsceneRelicTests : CutsceneTest
{
    /// <summary>
    /// A single looping sprite per animation, so Playing can tell them apart by the first sprite's
    /// name.
    /// </summary>
    static NightDesertRelicCutscene.AnimationSpritesAndFrequency Anim(string name) =>
        new NightDesertRelicCutscene.AnimationSpritesAndFrequency { sprites = new List<Sprite> { Scenes.Blank(name) }, loop = true, frequency = 0.2f };

    [Fact]
    public void NightDesertTalksWithTheKingAndQueenActingThenChangesScene()
    {
        NightDesertRelicCutscene night = null;
        Scene("relics.txt", g =>
        {
            night = Actor("Night Cutscene", 0, 0).AddComponent<NightDesertRelicCutscene>();
            night.goToScene = Scenes.Data("Night End");
            (night.king, night.queen) = (Walker("King", 1, 3), Walker("Queen", -1, 3));
            (night.kingStopPoint, night.queenExitPoint) = (Point("King Stop", 3, 0), Point("Queen Exit", -8, 0));
            // Five dialogue triggers, one for each part of the scene, all reporting to
            // OnDialogueComplete.
            night.dialogueTriggers = Enumerable.Range(1, 5).Select(i => Actor("Talk " + i, 0, 3, typeof(DialogueTrigger)).GetComponent<DialogueTrigger>()).ToArray();
            night.DialogueCompleteEvent = Event(night.OnDialogueComplete);
            (night.queenIdleDownSprites, night.queenCryingSprites, night.queenRaisingSprites) = (Anim("Queen Idle"), Anim("Queen Crying"), Anim("Queen Raising"));
            (night.queenWalkingSprites, night.kingWalkingSprites, night.kingIdleSprites) = (Anim("Queen Walk"), Anim("King Walk"), Anim("King Idle"));
        });
        // Returns the name of the first sprite the actor's animation currently holds.
        string Playing(GameObject actor) => actor.GetComponent<EasySpriteAnimation>().sprites[0].name;

        Assert.True(player.isCutsceneMode);
        Assert.Equal("Queen Crying", Playing(night.queen));
        Read("The night is cold.");
        EngineLoop.Run(1f);
        Assert.False(player.move.AllowMovement);
        Read("The stars are out.");
        Assert.Equal("Queen Idle", Playing(night.queen));
        Read("She is crying.");
        EngineLoop.Run(1f);
        // The queen cries 1 s after the third line and is raising 1.5 s after that.
        Assert.Equal("Queen Crying", Playing(night.queen));
        EngineLoop.Run(1.5f);
        Assert.Equal("Queen Raising", Playing(night.queen));
        Read("Let us walk.");
        Assert.Equal(("Queen Walk", "King Walk"), (Playing(night.queen), Playing(night.king)));
        // Only the king's arrival leads on, a pause after he stops.
        Assert.True(Line("Good night."));
        // The king stops at his point's x at his own height; the queen walks out to x = -8.
        Near(3, 3, night.king.transform);
        Near(-8, 3, night.queen.transform);

        DialogueScene.Click();
        // 2.05 s after the last click the overlay is black, and the scene changes within the next
        // second.
        EngineLoop.Run(2.05f);
        Assert.Equal(Color.black, globals.ScreenOverlay.color);
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Night End", 1f));
    }

    [Fact]
    public void SecretRelicAlternatesSpeechesAndTapesWithEffectsThenChangesScene()
    {
        SecretRelicCutscene relic = null;
        Scene("relics.txt", g =>
        {
            var go = Actor("Secret Relic", 0, 0, typeof(DialogueTrigger));
            relic = go.AddComponent<SecretRelicCutscene>();
            relic.goToScene = Scenes.Data("Relic End");
            relic.dialogueTrigger = go.GetComponent<DialogueTrigger>();
            relic.worldCanvasAnimator = Actor("World Canvas", 0, 0, typeof(Animator)).GetComponent<Animator>();
            // All four post effects start inactive; only the fifth tape turns them all on.
            relic.postEffectVolume = go.AddComponent<Volume>();
            var profile = relic.postEffectVolume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
            profile.Add<Bloom>(); profile.Add<FilmGrain>(); profile.Add<ChromaticAberration>(); profile.Add<LensDistortion>();
            profile.components.ForEach(c => c.active = false);
            // One 1000 by 500 sky sprite is shared by both parallax layers, which scroll at speeds
            // 0.5 and 2.
            var sky = Sprite.Create(new Texture2D(1000, 500), new Rect(0, 0, 1000, 500), new Vector2(0.5f, 0.5f));
            sky.name = "Sky";
            relic.starsParallaxes = new[] { 0.5f, 2f }.Select(speed => new SecretRelicCutscene.StarsParallaxData { speed = speed }).ToArray();
            foreach (var p in relic.starsParallaxes) (p.renderer = Actor("Sky", 0, 0, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>()).sprite = sky;
            relic.skyGlitches = new[] { Scenes.Blank("Glitch 1"), Scenes.Blank("Glitch 2") };
            relic.bgmData = ScriptableObject.CreateInstance<BackgroundMusicData>();
            // 44100 × 90 samples at 44100 Hz make a 90 s music clip; the click below is 4410
            // samples, a tenth of a second.
            Scenes.Set(relic.bgmData, "_clip", AudioClip.Create("Tapes Music", 44100 * 90, 1, 44100, false));
            relic.tape_in_SFX = relic.tape_out_SFX = relic.screen_onoff_SFX = AudioClip.Create("Click", 4410, 1, 44100, false);
            relic.SpeechComplete = Event(relic.OnSpeechComplete);
            relic.TapeComplete = Event(relic.OnTapeComplete);
        });
        var screen = relic.worldCanvasAnimator;
        var sky2 = relic.starsParallaxes[1];
        var profile = relic.postEffectVolume.profile;
        string[] numbers = { "one", "two", "three", "four", "five" };

        Assert.True(player.isCutsceneMode);
        for (int i = 0; i < 5; i++)
        {
            Read("Speech " + numbers[i] + ".");
            Assert.True(Line("Tape " + numbers[i] + "."));
            Assert.True(screen.GetBool("TurnOn"));
            // The fourth copy of the faster sky shows "Sky" for the first two tapes, then Min(i -
            // 1, 2) picks Glitch 1 for the third tape and Glitch 2 for the fourth and fifth.
            Assert.Equal(i < 2 ? "Sky" : "Glitch " + Math.Min(i - 1, 2), sky2.renderers[3].sprite.name);
            Assert.Equal(i == 4, profile.components.All(c => c.active));
            // Read slowly, the last tape lets the effects build up to their peak.
            if (i == 4) EngineLoop.Run(6f);
            DialogueScene.Click();
        }
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.clip.name == "Tapes Music");
        Assert.True(screen.GetBool("TurnOff"));
        EngineLoop.Run(3.5f);
        profile.TryGet(out Bloom bloom);
        profile.TryGet(out LensDistortion lens);
        // 3.5 s after the screen turns off, bloom has reached 1 and the lens distortion is no
        // longer zero.
        Assert.Equal(1f, bloom.intensity.value);
        Assert.NotEqual(0f, lens.intensity.value);
        // The four copies of each sky keep scrolling inside the window around the original's start.
        Assert.All(sky2.pieces, p => Assert.InRange(p.position.y, sky2.minY, sky2.maxY));
        // At least one copy has moved away from both of its start heights, so the sky is still
        // scrolling.
        Assert.Contains(sky2.pieces, p => p.position.y != 0 && p.position.y != -5);
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Relic End", 1f));
    }
}
