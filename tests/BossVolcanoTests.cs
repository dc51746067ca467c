/*
 * Runs the volcanic boss's state machine inside a built boss-fight scene and checks how its states
 * switch, time themselves and attack. Fight builds the scene with a running FSMController on the
 * root and a body that carries the sprite animation, then hands the root to a callback. That
 * callback adds states with State, links them with To and Roll, and gives attacks their shooters,
 * fists and lava-ball templates. The shared fields fsm and body are set inside Fight before the
 * callback runs, so State works only from within that callback. Each test then steps the engine
 * and reads fsm.currentState, the body's sprites and the spawned bullets, and it fails at the end
 * if any warning or error was logged.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static BossArcherTests;

/// <summary>
/// The volcano fighter's state machine. With the fight under way its states run, switch on
/// their timers and transitions, and each attack keeps its rhythm.
/// </summary>
public class BossVolcanoTests : GameTest
{
    /// <summary>
    /// Filled by the log listener and checked empty at the end of every test; the failure message
    /// joins the distinct texts.
    /// </summary>
    readonly List<string> errors = new List<string>();
    FSMController fsm;
    GameObject body;

    public BossVolcanoTests()
    {
        // Messages of type Log are ignored, so only warnings, errors, asserts and exceptions are
        // counted.
        Application.logMessageReceived += (m, t, type) => { if (type != LogType.Log) errors.Add(m); };
    }

    /// <summary>
    /// Builds count blank sprites named name plus index, for example ("idle", 4) gives idle0 to
    /// idle3, so each state's frame list differs from every other list the asserts compare.
    /// </summary>
    static List<Sprite> Frames(string name, int count) => Enumerable.Range(0, count).Select(i => Scenes.Blank(name + i)).ToList();

    /// <summary>
    /// The fighter as the boss scene holds it: the state machine (ticked to run from the start) on
    /// the root, a body with its sprite animation, and the states as children.
    /// </summary>
    void Fight(System.Action<Transform> states)
    {
        EngineLoop.BuildScene(() =>
        {
            Globals.SetupNewGame();
            Scenes.BuildGameScene(Scenes.Data("Cool Guy Bossfight"), Vector2.zero);
            var root = Point("Cool Guy", 0, 5);
            fsm = root.gameObject.AddComponent<FSMController>();
            fsm.isRunning = true;
            // The body sits at (0, 5); the gust test checks that it ends back at exactly this
            // position.
            body = Point("Body", 0, 5, root, typeof(SpriteRenderer), typeof(EasySpriteAnimation), typeof(BoxCollider2D)).gameObject;
            // A single rest frame that matches no state's frames, so the sprite asserts can only
            // pass once a state's animation has taken over the body.
            body.GetComponent<EasySpriteAnimation>().sprites = Frames("rest", 1);
            states(root);
        });
        // The scene's entry hands the player control after its fade.
        Assert.True(EngineLoop.RunUntil(() => !Globals.Player.isCutsceneMode, 3f));
    }

    /// <summary>
    /// Adds a T as a child of the fsm root and sets its transitionDuration, which is the time a
    /// transition that waits for the state's end holds back. When frames is given, the state also
    /// gets a body animation that plays four looping frames at 0.1 on the shared body; without
    /// frames, bodyAnimation stays unset.
    /// </summary>
    T State<T>(string name, float duration, string frames = null) where T : CoolGuyVolcanicState
    {
        var state = Scenes.Object(name, fsm.transform).AddComponent<T>();
        state.transitionDuration = duration;
        if (frames == null) return state;
        var a = state.bodyAnimation = state.gameObject.AddComponent<CoolGuyVolcanicStateAnimation>();
        (a.referenceObject, a.spriteAnimationActive, a.spriteFrames, a.spriteFrequency, a.spriteLoop) = (body, true, Frames(frames, 4), 0.1f, true);
        return state;
    }

    /// <summary>
    /// Puts the transition on from's GameObject, aimed at to. It waits for from's duration by
    /// default; passing false lets it fire as soon as its own condition holds.
    /// </summary>
    static T To<T>(BaseState from, BaseState to, bool waitForStateEnd = true) where T : BaseTransition
    {
        var transition = from.gameObject.AddComponent<T>();
        (transition.EndState, transition.WaitForStateEnd) = (to, waitForStateEnd);
        return transition;
    }

    /// <summary>
    /// The transition fires when the machine's "roll" variable equals roll, compared as text. Three
    /// of these on idle make the 1 to punch, 2 to spit, 3 to guard table that byRoll mirrors.
    /// </summary>
    static void Roll(BaseState from, int roll, BaseState to) =>
        To<VariableTransition>(from, to).variableComparison = new VariableTransition.Comparison
        { variableName = "roll", comparator = VariableTransition.Comparator.Equals, value = roll.ToString() };

    /// <summary>
    /// The shooting point "Mouth" is set 3 units right of parent. Speed 0, no charge and not
    /// parryable are fixed here; bullet may be null where the state carries its own bullet.
    /// </summary>
    static Shooter Shooter(Transform parent, Bullet bullet)
    {
        var shooter = parent.gameObject.AddComponent<Shooter>();
        (shooter.bullet, shooter.startPoint) = (bullet, Point("Mouth", parent.position.x + 3, parent.position.y, parent));
        (shooter.withCharge, shooter.parryable, shooter.speed, shooter.shootableLife) = (false, false, 0, 20);
        return shooter;
    }

    /// <summary>A lava ball the player's spin can solidify, with its explosion as a child.</summary>
    static Bullet LavaBall()
    {
        // The holder is made inactive so the template ball and everything under it never runs or
        // collides; only copies made from it act. Each call creates its own holder.
        var prefabs = Scenes.Object("Prefabs");
        prefabs.SetActive(false);
        var ball = Point("Lava Ball", 0, 0, prefabs.transform, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(DamageOnTrigger)).gameObject;
        // The tag, the trigger collider and the kinematic body make the ball a bullet that
        // overlaps things without physics pushing it; dragDown zero keeps it from sinking.
        ball.tag = "Bullet";
        (ball.GetComponent<CircleCollider2D>().isTrigger, ball.GetComponent<Rigidbody2D>().bodyType) = (true, RigidbodyType2D.Kinematic);
        ball.AddComponent<Bullet>().dragDown = Vector3.zero;
        var solid = ball.AddComponent<CoolGuyBulletSolidifiableActor>();
        solid.solidRenderer = Point("Solid", 0, 0, ball.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        // One shared empty list serves as both the solid and the liquid colliders, so solidifying
        // switches no colliders on or off.
        solid.collidersWhenSolid = solid.collidersWhenLiquid = new ColliderInfo { colliders = new List<Collider2D>() };
        // The explosion's animation starts disabled; the spit check later expects this child to
        // still be inactive after the ball turns solid.
        var explosion = Point("Explosion", 0, 0, ball.transform, typeof(SpriteRenderer), typeof(EasySpriteAnimation), typeof(DamageOnTrigger)).gameObject;
        var animation = explosion.GetComponent<EasySpriteAnimation>();
        (animation.sprites, animation.enabled) = (Frames("boom", 3), false);
        var exploder = explosion.AddComponent<Exploder>();
        (exploder.spriteAnimation, exploder.damageTrigger) = (animation, explosion.GetComponent<DamageOnTrigger>());
        return ball.GetComponent<Bullet>();
    }

    /// <summary>
    /// A damaging box 3 units above the root; the punch check reads its localScale.y to see it grow
    /// and shrink back.
    /// </summary>
    static Collider2D Fist(string side, Transform root) => Point(side + " Fist", 0, 3, root, typeof(BoxCollider2D), typeof(DamageOnTrigger)).GetComponent<BoxCollider2D>();

    [Fact]
    public void TheFighterRollsItsAttacksTimesThemAndGuardsWhenThePlayerComesClose()
    {
        // Filled in by the build callback, which runs inside Fight before the asserts use them.
        CoolGuy_Volcanic_IdleHiGuard idle = null;
        CoolGuy_Volcanic_Punch punch = null;
        CoolGuy_Volcanic_LavaSpit spit = null;
        CoolGuy_Volcanic_IdleLoGuard guard = null;
        Fight(root =>
        {
            idle = State<CoolGuy_Volcanic_IdleHiGuard>("Idle", 1, "idle");
            punch = State<CoolGuy_Volcanic_Punch>("Punch", 0.5f, "punch");
            spit = State<CoolGuy_Volcanic_LavaSpit>("Lava Spit", 0.5f, "spit");
            guard = State<CoolGuy_Volcanic_IdleLoGuard>("Guard", 0.5f, "guard");
            fsm.initialState = idle;
            Roll(idle, 1, punch);
            Roll(idle, 2, spit);
            Roll(idle, 3, guard);
            // A 4 by 2 trigger zone. The transition built from it does not wait for idle's end, so
            // the player entering the zone switches to guard at once.
            var zone = Point("Too Close", 0, 2, root, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
            (zone.size, zone.isTrigger) = (new Vector2(4, 2), true);
            To<InColliderTransition>(idle, guard, false).collider2D = zone;
            // Every attack hands back to idle through a plain transition once its own 0.5 s are
            // up.
            foreach (var state in new BaseState[] { punch, spit, guard }) To<BaseTransition>(state, idle);

            // The root is the middle point; with the player at x = -3, the left fist is the one
            // expected to punch.
            punch.midPoint = root;
            (punch.punchColliderLeft, punch.punchColliderRight) = (Fist("Left", root), Fist("Right", root));
            (punch.armPivotLeft, punch.armPivotRight) = (Scenes.Object("Left Arm", root), Scenes.Object("Right Arm", root));
            (spit.shooter, spit.bullet, spit.shootFrame) = (Shooter(root, null), LavaBall(), 2);
        });
        // This starts the player outside the guard zone and to the left of the middle.
        Globals.Player.transform.position = new Vector2(-3, -3);
        var frames = body.GetComponent<EasySpriteAnimation>();

        // Each second the idle state rolls 1 to 3 and the roll picks the next state, which runs for
        // its own time and hands back to idle.
        var seen = new HashSet<BaseState>();
        // Index 0 stays null because the rolls run from 1 to 3.
        var byRoll = new BaseState[] { null, punch, spit, guard };
        // The loop runs at most 40 idle cycles and stops early once all three attacks have been
        // seen.
        for (int i = 0; i < 40 && seen.Count < 3; i++)
        {
            // 2 s covers an attack's 0.5 s plus part of idle's second, whichever state the loop
            // arrived in.
            Assert.True(EngineLoop.RunUntil(() => fsm.currentState == idle, 2f));
            // One step lets idle's animation apply before its frames are compared with the body's.
            EngineLoop.Step();
            Assert.Equal(idle.bodyAnimation.spriteFrames, frames.sprites);
            // The roll is read right after idle is entered, so it is the value that picks this
            // cycle's attack.
            int roll = fsm.Variables.GetInt("roll");
            // 1.2 s gives idle's 1 s run some margin before the switch must have happened.
            Assert.True(EngineLoop.RunUntil(() => fsm.currentState != idle, 1.2f));
            Assert.Same(byRoll[roll], fsm.currentState);
            seen.Add(fsm.currentState);
            // A state starts on the frame after the switch.
            EngineLoop.Step();
            Assert.Equal(((CoolGuyVolcanicState)fsm.currentState).bodyAnimation.spriteFrames, frames.sprites);
            if (fsm.currentState == punch)
            {
                // The player is left of the middle: the left fist grows to full height.
                EngineLoop.Run(0.4f);
                // Punch lasts 0.5 s: at 0.4 s the fist is near full height, then idle must return
                // within the next 0.3 s with the fist back at zero height.
                Assert.True(punch.punchColliderLeft.transform.localScale.y > 0.9f);
                Assert.True(EngineLoop.RunUntil(() => fsm.currentState == idle, 0.3f));
                Assert.Equal(0f, punch.punchColliderLeft.transform.localScale.y);
            }
            // Only spit runs with no live bullet take this branch, so Single below finds exactly
            // the newly shot ball; the inactive template is skipped because FindObjectsOfType
            // ignores inactive objects.
            if (fsm.currentState == spit && !Object.FindObjectsOfType<Bullet>().Any())
            {
                // The spit shoots on its frame; the player's spin turns the lava ball solid.
                Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<Bullet>().Any(), 0.5f));
                // With frames at 0.1, shoot frame 2 comes about 0.2 s into the state, inside the
                // 0.5 s wait above.
                var ball = Object.FindObjectsOfType<CoolGuyBulletSolidifiableActor>().Single();
                // The player stands one unit left of the ball, within reach of the spin.
                Globals.Player.transform.position = ball.transform.position + new Vector3(-1, 0, 0);
                PuzzleTests.Spin(1.2f);
                Assert.True(ball.isSolid());
                Assert.False(ball.GetComponentInChildren<Exploder>(true).gameObject.activeSelf);
                // The player goes back to the start spot so later punches still pick the left fist
                // and the guard zone stays empty.
                Globals.Player.transform.position = new Vector2(-3, -3);
            }
        }
        Assert.Equal(3, seen.Count);

        // The player stepping close makes it guard at once, before the idle time is up.
        Assert.True(EngineLoop.RunUntil(() => fsm.currentState == idle, 2f));
        // (0, 2) lies inside the guard zone, and the 0.2 s limit is well under idle's 1 s.
        Globals.Player.transform.position = new Vector2(0, 2);
        Assert.True(EngineLoop.RunUntil(() => fsm.currentState == guard, 0.2f));
        Assert.True(errors.Count == 0, string.Join("\n", errors.Distinct()));
    }

    [Fact]
    public void TheRockSpitClearsEveryRockOfItsRunEvenThoseThatLandAfterItEnds()
    {
        CoolGuy_Volcanic_RockSpit spit = null;
        BaseState rest = null;
        Fight(root =>
        {
            // Duration 0 lets the spit hand over as soon as it finishes its own work; rest's 100 s
            // keeps the machine in rest through every later check.
            spit = State<CoolGuy_Volcanic_RockSpit>("Rock Spit", 0);
            rest = State<CoolGuy_Volcanic_IdleLoGuard>("Rest", 100);
            fsm.initialState = spit;
            To<BaseTransition>(spit, rest);
            (spit.shooter, spit.bullet, spit.bulletCount) = (Shooter(root, null), LavaBall(), 3);
            // An empty list means the exploder has no renderers to hide.
            spit.bullet.GetComponentInChildren<Exploder>(true).objectsToHide = new List<SpriteRenderer>();
            // The shadow template sits under the inactive prefab holder, so only active copies are
            // counted below; StartsWith also matches copies whose names gain a suffix.
            spit.Shadow = Point("Rock Shadow", 0, 0, spit.bullet.transform.parent, typeof(SpriteRenderer)).gameObject;
            // Rocks land in this 4 by 2 trigger area at (6, -4); the last assert checks that no
            // bullet is left inside it.
            var area = Point("Rock Area", 6, -4, root, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
            (area.size, area.isTrigger, spit.spawnArea) = (new Vector2(4, 2), true, area);
        });
        // The last rock lands half a second after the state has ended; its shadow goes too.
        Assert.True(EngineLoop.RunUntil(() => fsm.currentState == rest, 5f));
        // 1.5 s after the switch covers the last rock, which lands half a second after the state
        // ends.
        EngineLoop.Run(1.5f);
        Assert.DoesNotContain(Object.FindObjectsOfType<SpriteRenderer>(), r => r.name.StartsWith("Rock Shadow"));
        Assert.DoesNotContain(Object.FindObjectsOfType<Bullet>(), b => spit.spawnArea.OverlapPoint(b.transform.position));
        Assert.True(errors.Count == 0, string.Join("\n", errors.Distinct()));
    }

    [Fact]
    public void TheLavaGustShootsInEvenBurstsAndPlaysWholeEachTime()
    {
        CoolGuy_Volcanic_LavaGust gust = null;
        BaseState rest = null;
        Fight(root =>
        {
            // 12 s of gust, then 0.5 s of rest and back again, so the gust runs twice.
            gust = State<CoolGuy_Volcanic_LavaGust>("Lava Gust", 12);
            rest = State<CoolGuy_Volcanic_IdleLoGuard>("Rest", 0.5f);
            fsm.initialState = gust;
            To<BaseTransition>(gust, rest);
            To<BaseTransition>(rest, gust);
            (gust.MainBody, gust.MainBodySpriteAnimator, gust.BodyShrinkFrames) = (body.transform, body.GetComponent<EasySpriteAnimation>(), Frames("shrink", 5));
            (gust.RetreatGoingUpPivot, gust.RetreatGoingDownPivot) = (Point("Up", 0, 6, root), Point("Down", 0, 2, root));
            // The right body starts hidden; the gust shows it while it is out, and the end of each
            // run must hide it again.
            gust.RightBody = Point("Right Body", 6, 0, root);
            gust.RightBody.gameObject.SetActive(false);
            (gust.AppereanceStartPoint, gust.AppereanceGoUpPivot, gust.AppereanceGoUpTime) = (Point("Start", 6, 0, root), Point("Risen", 6, 3, root), 0.2f);
            // The camera magnet (with its locked camera and bounds) that the gust pans.
            Scenes.Object("Main Virtual Camera", null, typeof(Cinemachine.CinemachineVirtualCamera)).tag = "MainVirtualCamera";
            // The locked camera has a confiner so the magnet the gust pans has a confined camera
            // to switch to.
            Scenes.Object("Locked Virtual Camera", null, typeof(Cinemachine.CinemachineVirtualCamera), typeof(Cinemachine.CinemachineConfiner2D));
            // The camera magnet needs a box collider, and the Bounds polygon added under it is the
            // shape it confines to.
            gust.CameraMagnet = Point("Camera Magnet", 0, 0, null, typeof(BoxCollider2D)).gameObject.AddComponent<CameraMagnet>();
            Point("Bounds", 0, 0, gust.CameraMagnet.transform, typeof(PolygonCollider2D));
            (gust.CameraMagnetMainPivot, gust.CameraMagnetRightPivot) = (Point("Camera Main", 0, 0, root), Point("Camera Right", 6, 0, root));
            gust.LimitRocksContainer = Scenes.Object("Rocks", root);
            // The shooter sits on the right body with a lava-ball template. The settings below are
            // a skip of 4 and 2, 3 s of shooting and a shot every 0.1 s.
            gust.Shooter = Shooter(gust.RightBody, LavaBall());
            (gust.Shoot_SkipEvery, gust.Shoot_SkipCount, gust.ShootDuration, gust.ShootFrequency) = (4, 2, 3, 0.1f);
            (gust.ShootPointA, gust.ShootPointB, gust.ShootPhaseMoveSpeed) = (Point("A", 4, 3, root), Point("B", 8, 3, root), 0.05f);
            (gust.ShootingFaceAnimation, gust.ShootingFaceAnimationFrames) = (Point("Face", 6, 0, gust.RightBody, typeof(SpriteRenderer), typeof(EasySpriteAnimation)).GetComponent<EasySpriteAnimation>(), Frames("face", 2));
        });
        var shots = new List<float>();
        // Every shot records its time, so the bursts can be split by the gaps between them.
        gust.Shooter.SetListener(_ => shots.Add(Time.time));

        // Shooting four, pausing, shooting four again... for the whole shooting time.
        Assert.True(EngineLoop.RunUntil(() => fsm.currentState == rest, 12f));
        // Grouping starts with one burst holding the first shot, and a gap above 0.25 s, more than
        // twice the 0.1 s shot rate, opens a new burst. For example, shots at 0, 0.1, 0.2, 0.3 and
        // then 0.6 give bursts of 4 and 1 so far.
        var bursts = new List<int> { 1 };
        for (int i = 1; i < shots.Count; i++)
        {
            if (shots[i] - shots[i - 1] > 0.25f) bursts.Add(0);
            bursts[bursts.Count - 1]++;
        }
        // The last burst is left out because the end of the shooting time can cut it short.
        Assert.True(bursts.Count >= 3);
        Assert.All(bursts.Take(bursts.Count - 1), n => Assert.Equal(4, n));

        // Its second run also plays to its end: the right body gone and the main one back in place.
        Assert.True(EngineLoop.RunUntil(() => fsm.currentState == gust, 2f));
        // Allowing up to 12 s covers a full second gust run.
        Assert.True(EngineLoop.RunUntil(() => fsm.currentState != gust, 12f));
        Assert.False(gust.RightBody.gameObject.activeSelf);
        // The body must be back where Fight placed it, with its collider on again.
        Assert.Equal(new Vector3(0, 5, 0), body.transform.position);
        Assert.True(body.GetComponent<BoxCollider2D>().enabled);
        Assert.True(errors.Count == 0, string.Join("\n", errors.Distinct()));
    }
}
