/*
 * Scenes of lava are built in code and advanced frame by frame, with assertions that spin water
 * solidifies each lava kind and that it melts back. Each test keeps its parts in locals that the
 * scene-building lambda assigns, so the lambda must run before any assertion. The test then drives
 * time with EngineLoop.Step, Run and RunUntil, and calls Spin from PuzzleTests. Colliders,
 * renderers, global variables and positions are read back between these calls. Timings in the
 * assertions are chosen against the durations set during setup, so changing one side means
 * changing the other.
 */
using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;
using static PuzzleTests;

/// <summary>Lava that spin water solidifies: geysers, sprinklers, bullets and the pudding that follows the player.</summary>
public class LavaTests : GameTest
{
    /// <summary>
    /// Creates a named object under the given parent through Scenes.Object and returns the added
    /// component, so its fields can be set on the spot; a null parent, as for the resetter, leaves
    /// the object at the scene root.
    /// </summary>
    static T Part<T>(string name, Transform parent) where T : Component => Scenes.Object(name, parent).AddComponent<T>();

    [Fact]
    public void SpinWaterSolidifiesTheGeyserWhichHoldsThenMeltsBack()
    {
        // Both locals stay null until the Scene lambda assigns them.
        LavaGeyserActor geyser = null;
        LavaGeyserMover mover = null;
        Scene(() =>
        {
            // The geyser root carries its own BoxCollider2D, and the column, renderers and both
            // colliders hang under the mover's transform so they travel with it.
            var root = Scenes.Object("Geyser", null, typeof(BoxCollider2D));
            root.transform.position = new Vector2(1.2f, 0);
            mover = Part<LavaGeyserMover>("Column", root.transform);
            // The RunUntil below waits for Y to reach 2, which only this endY makes reachable.
            mover.endY = 2;
            mover.moveCurve = AnimationCurve.Linear(0, 0, 1, 1);
            mover.moveTime = 1;
            mover.stayUpSize = 0.5f;
            // This curve is 0 at both ends and peaks at 1 halfway through.
            mover.stayUpCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
            mover.stayUpTime = 2;
            // HighEnoughY of 1 lies between the two heights at which the test solidifies the
            // geyser: 2, where the colliders swap, and 0, where they don't.
            mover.HighEnoughY = 1;
            mover.waitTime = 2;
            geyser = root.AddComponent<LavaGeyserActor>();
            geyser.geyserMover = mover;
            geyser.solidRenderer = Part<SpriteRenderer>("Solid", mover.transform);
            geyser.bubbleRenderer = Part<SpriteRenderer>("Bubble", mover.transform);
            geyser.liquidCollider = Part<BoxCollider2D>("Liquid", mover.transform);
            geyser.solidCollider = Part<BoxCollider2D>("Solid Block", mover.transform);
            // The solid block starts disabled; the assertions below expect solidifying high up to
            // enable it and melting to disable it again.
            geyser.solidCollider.enabled = false;
            // Worked timing: after the Spin the test runs 1 second and the geyser is still solid,
            // then 2.5 more, for 3.5 in total. That total passes this 3, so the geyser has melted
            // by the next check.
            geyser.timeToDesolidify = 3;
            // The global bool named here is expected to be true while the geyser is solid and
            // false once it melts.
            geyser.onSolidificationTurnVariable = "geyser_solid";
        });
        // Reads the column's height relative to the root at (1.2, 0).
        float Y() => mover.transform.localPosition.y;

        // One whole cycle moves smoothly, with no jump between its phases.
        float last = Y(), biggestStep = 0;
        // Runs 420 steps and records the largest change in height between two consecutive steps,
        // which must stay under 0.1 units.
        for (int i = 0; i < 60 * 7; i++)
        {
            EngineLoop.Step();
            biggestStep = Mathf.Max(biggestStep, Mathf.Abs(Y() - last));
            last = Y();
        }
        Assert.True(biggestStep < 0.1f, "the geyser jumped by " + biggestStep);

        EngineLoop.RunUntil(() => Y() >= 2f);
        Spin(1.1f);
        Assert.True(geyser.isSolid());
        Assert.True(geyser.solidCollider.enabled);
        Assert.False(geyser.liquidCollider.enabled);
        Assert.True(Globals.Variables.GetBool("geyser_solid"));
        float held = Y();
        EngineLoop.Run(1f);
        // Exact equality: a solid geyser must not move at all.
        Assert.Equal(held, Y());

        EngineLoop.Run(2.5f);
        Assert.False(geyser.isSolid());
        Assert.False(geyser.solidCollider.enabled);
        Assert.True(geyser.liquidCollider.enabled);
        Assert.False(Globals.Variables.GetBool("geyser_solid"));
        // Once melted, the column is expected to resume moving.
        Assert.NotEqual(held, Y());

        // Solidified while low, it keeps its liquid collider.
        EngineLoop.RunUntil(() => Y() == 0f);
        // This solidifies the geyser at height 0, below HighEnoughY. Unlike the earlier case at 2,
        // the liquid collider stays on and the solid one stays off.
        Spin(1.1f);
        Assert.True(geyser.isSolid());
        Assert.True(geyser.liquidCollider.enabled);
        Assert.False(geyser.solidCollider.enabled);
    }

    [Fact]
    public void ASolidSprinklerStopsOnASnapAngleUntilTheResetterMeltsIt()
    {
        LavaSprinklerActor sprinkler = null;
        LavaSprinklersResetter resetter = null;
        BoxCollider2D block = null;
        Scene(() =>
        {
            var parent = Scenes.Object("Sprinklers");
            // The sprinkler root has a trigger collider with DamageOnTrigger. Its triggerMe flag
            // is read to see whether the stream hurts.
            var root = Scenes.Object("Sprinkler", parent.transform, typeof(BoxCollider2D), typeof(DamageOnTrigger));
            root.transform.position = new Vector2(1.2f, 0);
            root.GetComponent<BoxCollider2D>().isTrigger = true;
            sprinkler = root.AddComponent<LavaSprinklerActor>();
            sprinkler.rotator = Part<Rotator>("Base", root.transform);
            sprinkler.stream = Part<ParticleSystem>("Stream", root.transform);
            sprinkler.colorWhenSolid = Color.black;
            sprinkler.speedWhenSolid = 0;
            block = Part<BoxCollider2D>("Block", root.transform);
            block.enabled = false;
            // The same block is in both the solid and the liquid list. With collidersSolidValue
            // true, it is expected on while solid and off after the reset.
            sprinkler.collidersWhenSolid = new List<Collider2D> { block };
            sprinkler.collidersSolidValue = true;
            sprinkler.collidersWhenLiquid = new List<Collider2D> { block };
            // The resetter is given the parent of the sprinkler rather than the sprinkler itself.
            resetter = Part<LavaSprinklersResetter>("Resetter", null);
            resetter.SprinklersParent = parent;
        });
        var damage = sprinkler.GetComponent<DamageOnTrigger>();

        // Turning the emission off also clears triggerMe. A Spin while the stream is off leaves
        // the sprinkler liquid, and the second swap turns the stream back on.
        sprinkler.SwapEmission();
        Assert.False(sprinkler.stream.emission.enabled);
        Assert.False(damage.triggerMe);
        Spin(1.1f);
        Assert.False(sprinkler.isSolid());
        sprinkler.SwapEmission();

        EngineLoop.Run(0.2f);
        // After 0.2 seconds of flowing, the Spin does solidify it.
        Spin(1.1f);
        Assert.True(sprinkler.isSolid());
        EngineLoop.Run(0.5f);
        Assert.False(sprinkler.rotator.isRotating);
        // The rotator must have stopped on a z angle that is a multiple of 30 degrees, to 3
        // decimal places.
        Assert.Equal(0f, sprinkler.rotator.transform.localEulerAngles.z % 30f, 3);
        Assert.Equal(Color.black, sprinkler.stream.colorOverLifetime.color.color);
        // A solid sprinkler is scaled to 1.1 on x and returns to 1 after the reset.
        Assert.Equal(1.1f, sprinkler.transform.localScale.x, 3);
        Assert.True(block.enabled);
        Assert.False(damage.triggerMe);
        sprinkler.SwapEmission();
        Assert.True(sprinkler.stream.emission.enabled);

        // A reset followed by 0.5 seconds restores every solid change: rotation, white colour,
        // simulation speed 1, scale 1, block off and damage on.
        resetter.Reset();
        EngineLoop.Run(0.5f);
        Assert.False(sprinkler.isSolid());
        Assert.True(sprinkler.rotator.isRotating);
        Assert.Equal(Color.white, sprinkler.stream.colorOverLifetime.color.color);
        Assert.Equal(1f, sprinkler.stream.main.simulationSpeed);
        Assert.Equal(1f, sprinkler.transform.localScale.x, 3);
        Assert.False(block.enabled);
        Assert.True(damage.triggerMe);
    }

    [Fact]
    public void ASolidifiableBulletBouncesBackOnceFromAWallAndStaysInsteadOfFading()
    {
        // Builds a kinematic trigger ball tagged Bullet that is its own shooter, with no downward
        // drag. The test sets a bounce force of 0.001, a bounce life of 0.5 and a destruction
        // delay of 0.1.
        SolidifiableBullet Bullet(float y)
        {
            var go = Scenes.Object("Lava Ball", null, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(DamageOnTrigger));
            go.tag = "Bullet";
            go.transform.position = new Vector2(0, y);
            go.GetComponent<CircleCollider2D>().isTrigger = true;
            go.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var bullet = go.AddComponent<SolidifiableBullet>();
            bullet.shooter = go;
            bullet.dragDown = Vector3.zero;
            bullet.bounceForce = 0.001f;
            bullet.bounceLife = 0.5f;
            bullet.destructionDelay = 0.1f;
            return bullet;
        }
        SolidifiableBullet hitter = null, misser = null;
        EngineLoop.BuildScene(() =>
        {
            Scenes.BuildGameScene(Scenes.Data("Volcano"), new Vector2(0, -20));
            var wall = Scenes.Object("Wall", null, typeof(BoxCollider2D));
            // The wall sits at x 4 on the line y 5. The hitter flies along that line and the
            // misser flies 5 units above it.
            wall.transform.position = new Vector2(4, 5);
            hitter = Bullet(5);
            misser = Bullet(10);
        });
        // One step runs before shooting, so the new objects are started.
        EngineLoop.Step();
        hitter.Shoot(Vector3.right, 0.002f, 3f);
        // The two shots differ only in their last argument: 3 for the hitter and 0.5 for the
        // misser. After 2.6 seconds, only the misser has been deactivated.
        misser.Shoot(Vector3.right, 0.002f, 0.5f);

        EngineLoop.Run(0.6f);
        // After 0.6 seconds the hitter is back left of x 3.5, having turned from the wall at 4. It
        // has lost its Bullet tag and no longer deals damage.
        Assert.True(hitter.transform.position.x < 3.5f);
        Assert.Equal("Untagged", hitter.tag);
        Assert.False(hitter.GetComponent<DamageOnTrigger>().triggerMe);
        float back = hitter.transform.position.x;
        EngineLoop.Run(2f);
        Assert.True(hitter.gameObject.activeSelf);
        // Over the next 2 seconds it keeps drifting left, but by less than 4.5 units, and stays
        // active.
        Assert.True(hitter.transform.position.x < back);
        Assert.True(hitter.transform.position.x > back - 4.5f);
        Assert.False(misser.gameObject.activeSelf);
    }

    [Fact]
    public void ThePuddingStepsTowardThePlayerEachTurnRestingEveryThirdAndSolidifiesInItsArea()
    {
        TileGrid grid = null;
        LavaPuddingActor pudding = null;
        LavaPuddingTurneable turns = null;
        CorrectAreaColliderHolder area = null;
        Scene(() =>
        {
            grid = Scenes.Object("Grid").AddComponent<TileGrid>();
            // A 10 by 10 grid with tile size 10 in Rogue move mode, so moves go through the turn
            // manager.
            grid.width = grid.height = 10;
            grid.tileSize = 10;
            grid.moveType = GridMoveType.Rogue;
            var player = GameObject.FindWithTag("Player").GetComponent<PlayerMainController>();
            player.gameObject.layer = LayerMask.NameToLayer("Player (-1)");
            player.GetComponent<GridElement>().grid = grid;
            // The player starts at (0.5, 0.5). The four Up presses below move it one unit each,
            // ending at (0.5, 4.5).
            player.transform.position = new Vector2(0.5f, 0.5f);
            var manager = Scenes.Object("Turns").AddComponent<RogueLikeTurnManager>();
            player.GetComponent<PlayerGridMoveController>().turnManager = manager;

            var go = Scenes.Object("Pudding", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(GridElement), typeof(Pathfinding.Seeker));
            go.GetComponent<GridElement>().grid = grid;
            go.transform.position = new Vector2(6.5f, 0.5f);
            pudding = go.AddComponent<LavaPuddingActor>();
            pudding.solidRenderer = Part<SpriteRenderer>("Solid", go.transform);
            // While solid, the pudding's colliders are expected to be set to false and reverted on
            // melting; the liquid list is left empty.
            pudding.collidersWhenSolid = new ColliderInfo { value = false, revert = true };
            pudding.collidersWhenLiquid = new ColliderInfo { colliders = new List<Collider2D>() };
            pudding.timeToDesolidify = 5;
            turns = go.AddComponent<LavaPuddingTurneable>();
            turns.target = player.transform;
            turns.seeker = go.GetComponent<Pathfinding.Seeker>();
            // The pudding is the turn manager's only enemy and follows the player's transform
            // through its Seeker.
            turns.distanceToTarget = 20;
            turns.restEveryXturns = 3;
            manager.enemies = new List<ITurneable> { turns };

            // A trigger area 1 wide and 3 tall centred at (3.5, 2). Its child Hole Edge collider
            // is the one later read back from collidersToDisable.
            area = Scenes.Object("Hole", null, typeof(BoxCollider2D)).AddComponent<CorrectAreaColliderHolder>();
            area.transform.position = new Vector2(3.5f, 2);
            area.GetComponent<BoxCollider2D>().size = new Vector2(1, 3);
            area.GetComponent<BoxCollider2D>().isTrigger = true;
            Part<BoxCollider2D>("Hole Edge", area.transform);
            pudding.correctAreas = new List<CorrectAreaColliderHolder> { area };
        });
        var gridElement = pudding.GetComponent<GridElement>();
        var player = Globals.Player;

        player.grid.SetGridMovement(true, true);
        EngineLoop.Run(0.5f);
        var cells = new List<Vector2Int>();
        var predicted = new List<Vector2Int>();
        for (int i = 0; i < 4; i++)
        {
            // Each turn is one press, one step and a release. The projection is read right after
            // that step, before 0.5 seconds let the move play out.
            Key("Move").Press(Vector2.up);
            EngineLoop.Step();
            Key("Move").Release();
            predicted.Add(turns.nextTurnProjection);
            EngineLoop.Run(0.5f);
            cells.Add(gridElement.GetPosition());
        }
        Assert.Equal(new Vector2(0.5f, 4.5f), (Vector2)player.transform.position);
        // The second turn repeats the first cell, a turn in which the pudding doesn't move. The
        // last cell steps up in y, following the player who has moved up.
        Assert.Equal(new[] { new Vector2Int(4, 0), new Vector2Int(4, 0), new Vector2Int(3, 0), new Vector2Int(3, 1) }, cells);
        // The projection read each turn must equal the cell actually reached.
        Assert.Equal(cells, predicted);
        Assert.Equal(Color.green, pudding.GetComponent<SpriteRenderer>().color);

        var edge = area.collidersToDisable[0];
        // ActDistance is raised before the Spin, which then solidifies the pudding.
        pudding.ActDistance = 10;
        Spin(1.1f);
        EngineLoop.Run(0.2f);
        Assert.True(pudding.isSolid());
        Assert.False(edge.enabled);
        // A solid pudding inside its correct area sits at the area's centre (3.5, 2) and disables
        // the area's edge collider.
        Assert.Equal(new Vector2(3.5f, 2), (Vector2)pudding.transform.position);
        // A further turn leaves the solid pudding in place.
        Key("Move").Press(Vector2.down);
        EngineLoop.Step();
        Key("Move").Release();
        EngineLoop.Run(0.5f);
        Assert.Equal(new Vector2(3.5f, 2), (Vector2)pudding.transform.position);

        // Five more seconds match timeToDesolidify 5, after which the pudding is liquid again and
        // the edge collider is back on.
        EngineLoop.Run(5f);
        Assert.False(pudding.isSolid());
        Assert.True(edge.enabled);
    }
}
