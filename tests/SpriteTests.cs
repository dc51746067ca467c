/*
 * Builds small scenes of sprites and drives them frame by frame with fixed time steps. The tests
 * check sorting order by height, sprite reflections, path followers, movers that rest between
 * legs, per-frame animation waits, delayed followers and player trigger areas. Box and Sprite make
 * one-unit or smaller sprites at 16 pixels per unit, and Trigger puts a sized trigger collider and
 * a component on an object. The scene tests build a game scene whose player starts at (-20, 0),
 * away from every trigger, and then move the player directly rather than through input.
 */
using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

/// <summary>Sorting order follows y; reflections, fades, animations and movers step as set.</summary>
public class SpriteTests : GameTest
{
    /// <summary>A sprite of px pixels a side at 16 per unit, pivot at the bottom centre.</summary>
    static Sprite Box(int px) => UnityEngine.Sprite.Create(new Texture2D(px, px), new Rect(0, 0, px, px), new Vector2(0.5f, 0f), 16);

    /// <summary>
    /// Creates the object with any extra component types, then adds a renderer holding a one-unit
    /// sprite at the given world position.
    /// </summary>
    static SpriteRenderer Sprite(string name, Vector2 at, Transform parent = null, params System.Type[] more)
    {
        var renderer = Scenes.Object(name, parent, more).AddComponent<SpriteRenderer>();
        renderer.sprite = Box(16);
        renderer.transform.position = at;
        return renderer;
    }

    /// <summary>
    /// The collider is added first, so it already exists when T is added and wakes.
    /// </summary>
    static T Trigger<T>(Component on, float size) where T : Component
    {
        var box = on.gameObject.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(size, size);
        return on.gameObject.AddComponent<T>();
    }

    [Fact]
    public void SortingFollowsYAndAReflectionMirrorsItsOrigin()
    {
        SpriteRenderer rock = null, crab = null, claw = null, reflection = null;
        EngineLoop.BuildScene(() =>
        {
            Scenes.BuildGameScene(Scenes.Data("Lake"), new Vector2(-20, 0));
            rock = Sprite("Rock", new Vector2(0, 2.5f));
            rock.gameObject.AddComponent<OrderByY>();
            crab = Sprite("Crab", Vector2.zero, null, typeof(Rigidbody2D), typeof(BoxCollider2D));
            var order = crab.gameObject.AddComponent<OrderByYConstantly>();
            order.additionalRenderer = claw = Sprite("Claw", new Vector2(0, 1), crab.transform);
            order.withOffset = 5;
            reflection = Sprite("Reflection", Vector2.zero, crab.transform);
            Scenes.Set(reflection.gameObject.AddComponent<SpriteReflectionRenderer>(), "alwaysAlignVertically", false);
            var water = Trigger<SpriteReflectionModifier>(new GameObject("Deep Water").transform, 1);
            water.transform.position = new Vector2(0, -6);
            water.changeReflectionSpriteSortingLayer = true;
            water.changeLayerTo = SortingLayer.NameToID("Wall Below");
        });
        // In these asserts the order is ten times the negated height: the rock at y 2.5 gets -25,
        // and later the crab at y -2 gets 20.
        EngineLoop.Step();
        Assert.Equal(-25, rock.sortingOrder);
        // The claw, an additional renderer, is kept 15 below the crab: -15 while the crab's order
        // is 0, and 5 once it is 20.
        Assert.Equal(-15, claw.sortingOrder);
        // A negative y scale shows the reflection flipped vertically under its origin.
        Assert.Equal(-1f, reflection.transform.localScale.y);

        crab.transform.position = new Vector2(3, -2);
        crab.sprite = Box(8);
        EngineLoop.Step();
        Assert.Equal(20, crab.sortingOrder);
        Assert.Equal(5, claw.sortingOrder);
        Assert.Same(crab.sprite, reflection.sprite);
        Assert.Equal(20, reflection.sortingOrder);

        // This puts the crab, and the reflection with it, inside the deep water trigger at (0,
        // -6).
        crab.transform.position = new Vector2(0, -6);
        EngineLoop.Step();
        Assert.Equal("Wall Below", reflection.sortingLayerName);
    }

    [Fact]
    public void APathFollowerWalksItsNodesActsOnArrivalAndWaits()
    {
        PathNode start = null, corner = null;
        SpriteRenderer snail = null;
        EngineLoop.BuildScene(() =>
        {
            start = new GameObject("Start").AddComponent<PathNode>();
            start.targetRotation = new Vector3(0, 0, 90);
            start.nextNode = corner = new GameObject("Corner").AddComponent<PathNode>();
            corner.transform.position = new Vector2(2, 0);
            (corner.waitHere, corner.triggerAnimation, corner.overrideSortingOrder, corner.sortingOrder) = (0.5f, "Turn", true, 7);
            corner.nextNode = new GameObject("End").AddComponent<PathNode>();
            corner.nextNode.transform.position = new Vector2(2, 2);
            snail = Sprite("Snail", Vector2.zero, null, typeof(Animator));
            snail.gameObject.AddComponent<FollowPath>().startNode = start;
        });
        // After 0.5 s the snail is halfway along the two-unit leg and has also turned halfway from
        // 0 towards the start node's 90 degrees.
        EngineLoop.Run(0.5f, 0.125f);
        Assert.Equal(new Vector3(1, 0, 0), snail.transform.position);
        Assert.Equal(45f, snail.transform.eulerAngles.z, 1);
        EngineLoop.Run(0.5f, 0.125f);
        // Reaching the corner makes it the current node and applies the corner's animation trigger
        // and sorting order.
        Assert.Same(corner, snail.GetComponent<FollowPath>().currentNode);
        Assert.True(snail.GetComponent<Animator>().GetBool("Turn"));
        Assert.Equal(7, snail.sortingOrder);

        // It waits at the corner, and not at all while the game is paused.
        TickUpdate.pause = true;
        EngineLoop.Run(1f, 0.125f);
        TickUpdate.pause = false;
        // The paused second adds nothing to the half-second wait, which only this run uses up, so
        // the snail is still exactly on the corner afterwards.
        EngineLoop.Run(0.5f, 0.125f);
        Assert.Equal(new Vector3(2, 0, 0), snail.transform.position);
        EngineLoop.Run(2f, 0.125f);
        Assert.Equal(new Vector3(2, 2, 0), snail.transform.position);
    }

    [Fact]
    public void AMoverOnAPathStopsItsLoopAndAnimationWhileResting()
    {
        MoveThroughPath mover = null;
        EngineLoop.BuildScene(() =>
        {
            mover = new GameObject("Crab", typeof(AudioSource), typeof(LoopingSoundPlayer), typeof(SpriteRenderer), typeof(EasySpriteAnimation)).AddComponent<MoveThroughPath>();
            mover.path = new[] { new GameObject("A"), new GameObject("B") };
            mover.path[0].transform.position = new Vector2(1, 0);
            mover.path[1].transform.position = new Vector2(1, 1);
            (mover.pauseIntervalMin, mover.pauseIntervalMax, mover.pauseDurationMin, mover.pauseDurationMax) = (1.05f, 1.05f, 0.5f, 0.5f);
            mover.speed = 2f;
            mover.soundWhileMoving = AudioClip.Create("steps", 1000, 1, 1000, false);
            mover.soundWhenStopMoving = AudioClip.Create("stop", 200, 1, 1000, false);
        });
        var source = mover.GetComponent<AudioSource>();
        var animation = mover.GetComponent<EasySpriteAnimation>();
        // At speed 2 the mover covers the one unit to A and the one unit up to B within the first
        // second.
        EngineLoop.Run(1f, 0.125f);
        Assert.Equal(new Vector3(1, 1, 0), mover.transform.position);
        Assert.True(source.loop && source.isPlaying && source.clip == mover.soundWhileMoving);

        // At 1.25 s the 1.05 s interval has passed: the mover rests in place, with its animation
        // off and the stop sound set without looping.
        EngineLoop.Run(0.25f, 0.125f);
        Assert.False(animation.enabled);
        Assert.False(source.loop);
        Assert.Same(mover.soundWhenStopMoving, source.clip);
        Assert.Equal(new Vector3(1, 1, 0), mover.transform.position);

        // At 1.75 s the half-second rest is over, and the mover walks on with its step loop.
        EngineLoop.Run(0.5f, 0.125f);
        Assert.True(animation.enabled);
        Assert.Same(mover.soundWhileMoving, source.clip);
        Assert.NotEqual(new Vector3(1, 1, 0), mover.transform.position);
    }

    [Fact]
    public void AnAnimationHoldsEachFrameItsOwnWaitAndStopsOnTheLastUnlessLooping()
    {
        var frames = new List<Sprite> { Box(8), Box(9), Box(10) };
        var flag = new GameObject("Flag", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        var animation = flag.gameObject.AddComponent<EasySpriteAnimation>();
        (animation.sprites, animation.frequencyPerSprite, animation.loop) = (frames, true, false);
        animation.waits = new List<float> { 0.25f, 0.5f };
        EngineLoop.Run(0.25f, 0.125f);
        Assert.Same(frames[1], flag.sprite);
        // At 0.625 s frame 1 has shown for 0.375 s of its 0.5 s. One more 0.125 s step, to 0.75 s,
        // reaches frame 2.
        EngineLoop.Run(0.375f, 0.125f);
        Assert.Same(frames[1], flag.sprite);
        EngineLoop.Step(0.125f);
        Assert.Same(frames[2], flag.sprite);
        EngineLoop.Run(1f, 0.125f);
        Assert.Same(frames[2], flag.sprite);
    }

    [Fact]
    public void AFollowerTakesTheWorldPlaceItsMotherHadADelayAgo()
    {
        var boat = new GameObject("Boat");
        boat.transform.position = new Vector2(10, 0);
        var mother = new GameObject("Mother");
        mother.transform.SetParent(boat.transform, false);
        var follower = new GameObject("Follower").AddComponent<DelayedTransform>();
        (follower.motherTransform, follower.delay) = (mother, 0.25f);
        for (int i = 0; i < 4; i++)
        {
            mother.transform.localPosition = new Vector2(i, 0);
            follower.SteppedUpdate(0.1f);
        }
        // Over the four 0.1 s steps the mother's world x goes 10, 11, 12, 13, since the boat adds
        // 10 to its local x. With a 0.25 s delay the follower is expected at 11, a world position
        // and not a local one.
        Assert.Equal(new Vector3(11, 0, 0), follower.transform.position);
    }

    [Fact]
    public void PlayerAreasSwapLayersAndCollidersAndFadeByDistance()
    {
        SpriteRenderer railing = null, fog = null, arch = null;
        BoxCollider2D wall = null;
        SortingLayerChanger stairs = null;
        EngineLoop.BuildScene(() =>
        {
            Scenes.BuildGameScene(Scenes.Data("Bridge"), new Vector2(-20, 0));
            railing = Sprite("Railing", new Vector2(5, 5));
            arch = Sprite("Arch", new Vector2(5, 7));
            wall = new GameObject("Wall").AddComponent<BoxCollider2D>();
            stairs = Trigger<SortingLayerChanger>(new GameObject("Stairs").transform, 1);
            // Entering the stairs puts the railing on Units and disables the wall collider.
            // Leaving under the default behaviour reverts both, as the asserts show.
            stairs.onEnterTargets = new List<SortingLayerChanger.Info>
            {
                new SortingLayerChanger.Info { target = railing.gameObject, changeLayerTo = SortingLayer.NameToID("Units") },
                new SortingLayerChanger.Info { collider = wall, colliderEnabled = false },
            };
            stairs.onExitTargets = new List<SortingLayerChanger.Info>
            {
                new SortingLayerChanger.Info { target = arch.gameObject, changeLayerTo = SortingLayer.NameToID("Units") },
            };
            fog = Sprite("Fog", new Vector2(0, 10));
            Trigger<ChangeAlphaByDistance>(fog, 10).alphaCurve = AnimationCurve.Linear(0, 1, 1, 0);
        });
        var player = Globals.Player.transform;
        // One step with the player still at (-20, 0) starts the scene outside every trigger before
        // the player is moved onto the stairs at the origin.
        EngineLoop.Step();
        player.position = Vector2.zero;
        EngineLoop.Step();
        Assert.Equal("Units", railing.sortingLayerName);
        Assert.False(wall.enabled);
        player.position = new Vector2(-20, 0);
        EngineLoop.Step();
        Assert.Equal("Default", railing.sortingLayerName);
        Assert.True(wall.enabled);

        // The other way round, leaving changes the exit list and coming back reverts it.
        stairs.behaviour = SortingLayerChanger.Behaviour.ChangeOnExit_RevertOnEnter;
        foreach (var (x, layer) in new[] { (0, "Default"), (-20, "Units"), (0, "Default") })
        {
            player.position = new Vector2(x, 0);
            EngineLoop.Step();
            Assert.Equal(layer, arch.sortingLayerName);
        }

        // The fog clears as the player walks from its edge towards its middle.
        player.position = new Vector2(0, 6);
        // A first step at y 6 enters the fog's trigger. The alpha is then read at y 8, where the
        // linear curve from 1 down to 0 is expected to give 0.5.
        EngineLoop.Step();
        player.position = new Vector2(0, 8);
        EngineLoop.Step();
        Assert.Equal(0.5f, fog.color.a, 3);
    }
}
