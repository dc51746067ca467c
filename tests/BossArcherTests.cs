using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The desert archer's fight. The bridge event starts it; phases run their waves; hits hurt the
/// boss as it jumps to its fall point; at zero the final cutscene plays and the archer walks off.
/// </summary>
public class BossArcherTests : GameTest
{
    readonly List<string> errors = new List<string>();
    BossFightSaladinoController boss;
    DestroyBridgeEvent bridge;
    SaladinoBossBattleFinalCutscene final;
    Transform arrowsContainer;

    public BossArcherTests()
    {
        Application.logMessageReceived += (m, t, type) => { if (type != LogType.Log) errors.Add(m); };
    }

    internal static Transform Point(string name, float x, float y, Transform parent = null, params System.Type[] components)
    {
        var t = Scenes.Object(name, parent, components).transform;
        t.position = new Vector2(x, y);
        return t;
    }
    static List<Transform> Points(string name, params float[] xy) =>
        Enumerable.Range(0, xy.Length / 2).Select(i => Point(name + i, xy[2 * i], xy[2 * i + 1])).ToList();
    static T Add<T>(string name, Transform parent = null) where T : Component => Scenes.Object(name, parent).AddComponent<T>();
    static UnityEvent Event(UnityAction action) { var e = new UnityEvent(); e.AddListener(action); return e; }
    static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);
    static List<Sprite> Sprites(string name) => new List<Sprite> { Scenes.Blank(name) };

    /// <summary>
    /// The arena as the desert scene holds it: the bridge event (at the player's spawn, or away),
    /// the archer with his four phase parts, the enemy hearts and the final cutscene.
    /// </summary>
    void Arena(bool onTheBridge = true)
    {
        DialogueScene.Build("BossArcher.txt", g =>
        {
            var prefabs = Scenes.Object("Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            var arrow = Scenes.Object("Arrow", prefabs, typeof(SpriteRenderer), typeof(Rigidbody2D));
            var shadow = Scenes.Object("Shadow", prefabs, typeof(SpriteRenderer));
            var bullet = Scenes.Object("Bullet", prefabs, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(DamageOnTrigger)).AddComponent<Bullet>();
            bullet.tag = "Bullet";
            var sounds = g.gameObject.AddComponent<SoundAtlas>();
            (sounds.CrabRecoil, sounds.CrabShoot) = (Clip("recoil"), Clip("shoot"));
            Scenes.Object("Steam Manager", null, typeof(SteamManager), typeof(SteamAchievementManager)).tag = "Steam Manager";

            var go = Scenes.Object("Saladino", Scenes.Object("Arena").transform, typeof(SpriteRenderer), typeof(AudioSource), typeof(BoxCollider2D), typeof(Jumper));
            go.transform.position = new Vector2(3, 6);
            var shooter = go.AddComponent<Shooter>();
            (shooter.bullet, shooter.startPoint) = (bullet, go.transform);
            foreach (var r in new[] { go.AddComponent<Repeater>(), go.AddComponent<Repeater>() }) (r.action, r.locked) = (new UnityEvent(), true);
            var life = go.AddComponent<EnemyLifeController>();
            (life.hearts, life.total, life.current) = (new Image[0], 3, 3);
            go.AddComponent<BossFightSaladinoDistanceActor>().ActDistance = 1f;
            var anim = go.AddComponent<EasySpriteAnimation>();
            (anim.sprites, anim.enabled) = (Sprites("Walk"), false);
            go.AddComponent<DialogueTrigger>().StrDialogueId = "ARCHER_MID";
            boss = go.AddComponent<BossFightSaladinoController>();
            (boss.midDialogueIdVar, boss.afterMidDialogue) = ("archer_mid_heard", Event(boss.StartNextPhase));

            var triple = boss.tripleStrikePhase = Add<BossFightSaladino_TripleStrikePhase>("Triple Strike");
            (triple.controller, triple.SpawnPoints, triple.FallPoints) = (boss, Points("Triple Spawn", 0, 9, 6, 9, 3, 10), Points("Fall Point", 3, 4, 8, 4));
            var race = boss.arrowRacePhase = Add<BossFightSaladino_ArrowRacePhase>("Arrow Race");
            (race.controller, race.Arrow) = (boss, arrow);
            (race.SaladinoVerticalSpawnPoint, race.SaladinoHorizontalSpawnPoint) = (Point("Vertical Spot", 3, 8), Point("Horizontal Spot", 8, 3));
            (race.TopArrowsSpawnPoints, race.TopArrowsArrivalPoints) = (Points("Top", -2, 7), Points("Top End", -2, -3));
            (race.BottomArrowsSpawnPoints, race.BottomArrowsArrivalPoints) = (Points("Bottom", 7, -3), Points("Bottom End", 7, 7));
            (race.LeftArrowsSpawnPoints, race.LeftArrowsArrivalPoints) = (Points("Left", -3, 2), Points("Left End", 9, 2));
            (race.RightArrowsSpawnPoints, race.RightArrowsArrivalPoints) = (Points("Right", 9, -2), Points("Right End", -3, -2));
            var area = Point("Arena Floor", 3, 2).gameObject.AddComponent<BoxCollider2D>();
            (area.size, area.isTrigger) = (new Vector2(8, 6), true);
            var shower = boss.arrowShowerPhase = Add<BossFightSaladino_ArrowShowerPhase>("Arrow Shower");
            (shower.controller, shower.SaladinoSpawnPoint, shower.Area, shower.Arrow, shower.Shadow) = (boss, Point("Shower Spot", 3, 9), area, arrow, shadow);
            (shower.MinQuantity, shower.MaxQuantity, shower.MinArrowDistance) = (2, 2, 1);
            var crazy = boss.crazyArrowPhase = Add<BossFightSaladino_CrazyArrowPhase>("Crazy Arrow");
            (crazy.controller, crazy.SaladinoSpawnPoint, crazy.Arrow, crazy.LandArea) = (boss, Point("Crazy Spot", -2, 8), arrow, area);
            (crazy.SpawnPoint, crazy.RotateSpeed, crazy.Repetitions, crazy.CrazyArrowAnimation) = (Points("Crazy Arrow", -1, 7, 1, 7), 360, 2, Sprites("Charge"));

            var hearts = Add<HeartsAnimations>("Enemy Hearts", GameObject.Find("Canvas").transform);
            hearts.lifeController = life;
            hearts.gameObject.SetActive(false);

            bridge = Point("Bridge Event", 0, onTheBridge ? 0 : -5).gameObject.AddComponent<DestroyBridgeEvent>();
            bridge.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            bridge.gameObject.AddComponent<AudioSource>();
            (bridge.trigger = bridge.gameObject.AddComponent<DialogueTrigger>()).StrDialogueId = bridge.dialogueId = "ARCHER_BRIDGE";
            (bridge.Bridge, bridge.BridgeParticlesEnd, bridge.BridgeRiseTime, bridge.BridgeCrumblingSound) = (Scenes.Object("Bridge"), new Vector3(0, 2, 0), 1f, Clip("crumble"));
            bridge.BridgeParticles = Scenes.Object("Bridge Particles", bridge.Bridge.transform);
            (bridge.ColliderToActivate = Add<BoxCollider2D>("Arena Door")).isTrigger = true;
            (bridge.Saladino, bridge.EnemyHearts, bridge.afterDialogue) = (boss, hearts, Event(bridge.AfterDialogueEvent));

            boss.afterDefeat = final = Add<SaladinoBossBattleFinalCutscene>("Final Cutscene");
            final.gameObject.AddComponent<DialogueTrigger>().StrDialogueId = final.dialogueId1 = "ARCHER_FINAL1";
            final.gameObject.AddComponent<DialogueCollection>().conditions = new List<Condition> { DialogueScene.When("ARCHER_FINAL2") };
            (final.afterDialogue1, final.Saladino, final.EnemyHearts, final.saladinoSpritesOverride) = (Event(final.AfterDialogue1), go, hearts, Sprites("Walk Off"));
            (final.NarwhallaCenterPoint, final.SaladinoCenterPoint) = (Point("Player Center", 3, 1), Point("Saladino Center", 3, 3));
            (final.SaladinoPreBridge, final.SaladinoPostBridge) = (Point("Pre Bridge", -1, 3), Point("Post Bridge", -5, 3));
            (final.SaladinoJumpOutSpawns, final.BridgeFinalPoint) = (Points("Jump Out", 3, 5, 9, 5), Point("Bridge Final", -3, 3));
            (final.BridgeGameObject, final.BridgeDoor) = (Scenes.Object("New Bridge"), Add<BoxCollider2D>("Bridge Door"));
            final.cutsceneBGM = ScriptableObject.CreateInstance<BackgroundMusicData>();
            Scenes.Set(final.cutsceneBGM, "_clip", Clip("farewell"));
            final.achievementName = "ARCHER_DEFEATED";
            final.TurnVariable = new VariableChangerAttribute { VariableName = "archer_defeated", VariableValue = "true" };
        });
        arrowsContainer = GameObject.Find("Saladino Spawned Children Container").transform;
    }

    /// <summary>Clicks through the dialogue on screen until the text box closes.</summary>
    static void Through()
    {
        Assert.True(EngineLoop.RunUntil(() => Globals.TextBoxController.isShown, 10f), "no dialogue opened");
        for (int i = 0; i < 30 && Globals.TextBoxController.isShown; i++)
        {
            DialogueScene.Click();
            EngineLoop.Run(0.3f);
        }
        Assert.False(Globals.TextBoxController.isShown);
    }

    Vector2 BossAt => boss.transform.position;

    [Fact]
    public void TheBridgeStartsTheFightHitsBringTheArcherDownAndHeWalksOff()
    {
        Arena();
        // The player stands on the bridge event: it crumbles and its dialogue opens.
        Through();
        Assert.True(Globals.Variables.GetBool(bridge.alreadyHeardDialogueVarName));
        Assert.False(bridge.Bridge.activeSelf);
        Assert.False(bridge.ColliderToActivate.isTrigger);
        Assert.True(bridge.EnemyHearts.gameObject.activeSelf);

        // Every third phase is a triple strike; the others are normal ones until the first hit,
        // berserk ones after it (from 2 health on). Each phase jumps to its own spot.
        var race = boss.arrowRacePhase;
        var normal = new[] { race.SaladinoVerticalSpawnPoint, race.SaladinoHorizontalSpawnPoint, boss.arrowShowerPhase.SaladinoSpawnPoint, boss.crazyArrowPhase.SaladinoSpawnPoint };
        var berserk = normal.Skip(1).ToArray();
        var crazySpot = (Vector2)boss.crazyArrowPhase.SaladinoSpawnPoint.position;
        for (int phase = 1, hits = 0; hits < 3; phase++)
        {
            Vector2 before = BossAt;
            Assert.True(EngineLoop.RunUntil(() => BossAt != before && !boss.collider.isTrigger, 10f));
            var spots = phase % 3 == 0 ? boss.tripleStrikePhase.SpawnPoints.ToArray() : hits == 0 ? normal : berserk;
            Assert.True(spots.Any(p => (Vector2)p.position == BossAt), phase + " " + BossAt);
            // The crazy arrows fly on after a hit and end their phase anyway, so that phase is left
            // to end by itself.
            if (BossAt == crazySpot) continue;
            EngineLoop.Run(1.5f);
            Globals.Player.transform.position = BossAt + Vector2.down;
            PuzzleTests.Spin(0.2f);
            hits++;
            // Hit, the archer jumps to the nearest fall point and takes the damage on landing.
            Assert.True(EngineLoop.RunUntil(() => boss.lifeController.current == 3 - hits, 3f));
            Assert.Contains(BossAt, boss.tripleStrikePhase.FallPoints.Select(p => (Vector2)p.position));
            // The mid-fight dialogue plays after the first hit only; it leads on to the next phase.
            if (hits == 1) Through();
            Assert.True(boss.isBerserk);
            Assert.Equal(hits < 3 ? boss.secondPhaseColor : Color.white, boss.spriteRenderer.color);
        }
        Assert.True(boss.isDefeated());

        // The final cutscene: two dialogues around the archer's jump to the centre, then he crosses
        // the new bridge and leaves.
        Through();
        Through();
        Assert.True(EngineLoop.RunUntil(() => Globals.Variables.GetBool("archer_defeated"), 20f));
        Assert.Equal((Vector2)final.SaladinoPostBridge.position, BossAt);
        Assert.False(final.BridgeDoor.enabled);
        Assert.True(Globals.Player.move.AllowMovement);
        Assert.Empty(errors);
    }

    [Fact]
    public void AnArrowRaceFiresAWaveAtTheEndOfEachOfItsWaits()
    {
        Arena(onTheBridge: false);
        var race = boss.arrowRacePhase;
        race.WaitForWave = 0.5f;
        race.StartVerticalArrowRace();
        Assert.True(EngineLoop.RunUntil(() => !boss.repeater.locked, 3f));
        Assert.True(EngineLoop.RunUntil(() => boss.repeater.locked, 10f));
        // "The first wave is one of the repetitions, so only repetitions - 1 waits are generated;
        // e.g. 5 repetitions gives 4 waits": one arrow per wave here.
        Assert.Equal(race.Repetitions - 1, arrowsContainer.childCount);
        Assert.Empty(errors);
    }

    [Fact]
    public void TheCrazyArrowTurnsToThePlayerAndCurvesIntoTheArenaAsOftenAsItsRepetitions()
    {
        Arena(onTheBridge: false);
        var crazy = boss.crazyArrowPhase;
        crazy.Repetitions = 3;
        crazy.StartCrazyArrow();
        Assert.True(EngineLoop.RunUntil(() => arrowsContainer.childCount > 0, 3f));
        var arrow = arrowsContainer.GetChild(0);
        // Its name counts the flights left as each one starts; spent, it fades out and the archer
        // moves on to the next phase.
        var flights = new HashSet<string>();
        Assert.True(EngineLoop.RunUntil(() => { flights.Add(arrow.name); return !arrow.gameObject.activeSelf; }, 10f));
        Assert.Equal(crazy.Repetitions, flights.Count);
        Assert.True(crazy.LandArea.OverlapPoint(arrow.position));
        Assert.True(Vector2.Distance(arrow.position, Globals.Player.transform.position) <= crazy.ShootDistance + 0.1f);
        Assert.True(EngineLoop.RunUntil(() => BossAt != (Vector2)crazy.SaladinoSpawnPoint.position, 3f));
        Assert.Empty(errors);
    }

    [Fact]
    public void AfterTheFightTheArcherBlocksTheWrongWayThenWalksOff()
    {
        DesertSaladinoFinalMovements archer = null;
        DialogueScene.Build("BossArcher.txt", g =>
        {
            var go = Scenes.Object("Saladino", null, typeof(SpriteRenderer), typeof(EasySpriteAnimation));
            go.transform.position = new Vector2(4, 0);
            var anim = go.GetComponent<EasySpriteAnimation>();
            anim.sprites = new List<Sprite> { Scenes.Blank("Walk") };
            anim.enabled = false;
            archer = go.AddComponent<DesertSaladinoFinalMovements>();
            archer.unitPerSecond = 4;
            archer.wrongWayDialogueId = "ARCHER_WRONG_WAY";
            archer.leftEdge = Point("Left Edge", -4, 0);
            archer.outOfScreenPoints = Points("Out", -4, 3, -4, 8);
            archer.trigger = Scenes.Object("Wrong Way").AddComponent<DialogueTrigger>();
            archer.trigger.StrDialogueId = "ARCHER_WRONG_WAY";
            archer.AfterWrongWayDialogueEvent = Event(archer.AfterWrongWayDialogue);
        });
        var trigger = archer.trigger.gameObject;
        float life = Globals.Player.life.current;

        // Passing the player, the archer bumps him one step up; back from the edge he stops two
        // units left of him and speaks.
        archer.MoveToEdge();
        Assert.True(EngineLoop.RunUntil(() => Globals.TextBoxController.isShown, 10f));
        Assert.Equal(1f, Globals.Player.transform.position.y, 2);
        Assert.True(Vector2.Distance(new Vector2(-2, 1), archer.transform.position) <= 0.05f);
        Through();

        // The player steps back down, the archer leaves through the points and the trigger is gone.
        Assert.True(EngineLoop.RunUntil(() => trigger == null, 10f));
        Assert.True(Vector2.Distance(new Vector2(-4, 8), archer.transform.position) <= 0.05f);
        Assert.Equal(0f, Globals.Player.transform.position.y, 2);
        Assert.Equal(life, Globals.Player.life.current);
        Assert.True(Globals.Player.move.AllowMovement);
        Assert.Empty(errors);
    }
}
