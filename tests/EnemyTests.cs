/*
 * Builds small gameplay scenes through the GameTest host and checks each enemy's behaviour by
 * driving the engine loop and asserting on positions, sprites, states, player life and global
 * variables. Each test passes a build action to Scene, which makes fresh Globals and an inactive
 * prefab root, and then advances time with Step, Run and RunUntil. The fields globals and prefabs
 * are replaced on every Scene call, and the helpers read them from there. Log warnings and errors
 * pile up in errors, and every test ends with NoErrors, so any logged warning fails it.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static UnityEngine.EngineLoop;
using Dog = SkeletonDoggoController.STATES;
using Phase = BulletBoyController.Phase;

/// <summary>Enemies in a scene run their states, hurt the player and are hit by the water spin.</summary>
public class EnemyTests : GameTest
{
    /// <summary>
    /// Collects every log message whose type isn't plain Log. NoErrors reports them all in one
    /// failure, joined by newlines.
    /// </summary>
    readonly List<string> errors = new List<string>();
    /// <summary>
    /// Set only inside Scene, so Player and Life work only after a test has called Scene.
    /// </summary>
    Globals globals;
    /// <summary>
    /// Root that Scene makes inactive before the build runs, so objects built under it stay
    /// inactive in the hierarchy and serve only as templates.
    /// </summary>
    Transform prefabs;

    /// <summary>
    /// Subscribed in the constructor, so each test instance collects only what is logged after it
    /// was created.
    /// </summary>
    public EnemyTests() => Application.logMessageReceived += (m, t, type) => { if (type != LogType.Log) errors.Add(m); };

    PlayerMainController Player => globals.player;
    /// <summary>
    /// Tests read this before acting and later compare it with life - 1, so a check passes only
    /// when exactly one point of damage was taken.
    /// </summary>
    float Life => Player.life.current;
    void NoErrors() => Assert.True(errors.Count == 0, string.Join("\n", errors));

    /// <summary>A gameplay scene with the player at the origin; prefabs wait under an inactive root.</summary>
    void Scene(System.Action build)
    {
        // One Step after building lets the new objects go through a frame before a test makes its
        // first assertion.
        BuildScene(() =>
        {
            // The player stands at the origin, and every test places enemies and reads positions
            // relative to it.
            globals = Scenes.BuildGameScene(Scenes.Data("Enemies"), Vector2.zero);
            var sounds = globals.gameObject.AddComponent<SoundAtlas>();
            // Both fields get the same short clip: 4410 samples at 44100 Hz in one channel, a
            // tenth of a second.
            sounds.CrabRecoil = sounds.CrabShoot = AudioClip.Create("crab", 4410, 1, 44100, false);
            prefabs = new GameObject("Prefabs").transform;
            // Made inactive before build runs, so anything parented here during the build is never
            // active.
            prefabs.gameObject.SetActive(false);
            build();
        });
        Step();
    }

    /// <summary>
    /// The object is parented with worldPositionStays false and then given a world position, so at
    /// is always in world coordinates whatever the parent's transform is.
    /// </summary>
    static GameObject Obj(string name, Vector2 at, Transform parent = null, params System.Type[] types)
    {
        var go = new GameObject(name, types);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.position = at;
        return go;
    }

    /// <summary>
    /// The child is placed at the parent's current world position, so its local position starts at
    /// zero.
    /// </summary>
    static GameObject Child(GameObject parent, string name, params System.Type[] types) => Obj(name, parent.transform.position, parent.transform, types);
    static Sprite Spr(string name) => Scenes.Blank(name);
    /// <summary>
    /// Eight sprites named name0 to name7, so any index from 0 to 7 is valid; tests compare them by
    /// reference or by name, such as "wet2".
    /// </summary>
    static Sprite[] Sheet(string name) => Enumerable.Range(0, 8).Select(i => Spr(name + i)).ToArray();

    /// <summary>
    /// Adds a trigger of half-size r (a circle of radius r, or a box with sides 2r) plus a
    /// DamageOnTrigger worth 1. The on argument sets triggerMe, the flag tests read to see whether
    /// the hazard is armed. Other collider types keep their default size.
    /// </summary>
    static T Hazard<T>(GameObject go, float r, bool on = true) where T : Collider2D
    {
        var c = go.AddComponent<T>();
        if (c is CircleCollider2D circle) circle.radius = r;
        if (c is BoxCollider2D box) box.size = Vector2.one * r * 2;
        c.isTrigger = true;
        var d = go.AddComponent<DamageOnTrigger>();
        (d.damage, d.triggerMe) = (1, on);
        return c;
    }

    void Spin(bool on)
    {
        // The spin is driven through the player's KeyPress input action, pressed and later
        // released, rather than by calling player code directly.
        var action = Player.GetComponent<PlayerInput>().actions["KeyPress"];
        if (on) action.Press(); else action.Release();
    }

    /// <summary>Sets serialized fields as the inspector does: name, value, name, value...</summary>
    static void Set(object target, params object[] pairs)
    {
        // Steps through the pairs two at a time: pairs[i] is cast to the field name and pairs[i +
        // 1] is its value, so ("roamingSpeed", 1f) sets roamingSpeed to 1.
        for (int i = 0; i < pairs.Length; i += 2) Scenes.Set(target, (string)pairs[i], pairs[i + 1]);
    }

    static string SpriteOf(Component c) => c.GetComponent<SpriteRenderer>().sprite.name;
    /// <summary>
    /// FindObjectsOfType skips inactive objects, so the bullet templates under the inactive prefab
    /// root are never counted.
    /// </summary>
    static Bullet[] Bullets() => Object.FindObjectsOfType<Bullet>();

    Bullet BulletPrefab()
    {
        // A kinematic body tagged "Bullet" with a damaging trigger of radius 0.2; it is parented
        // under prefabs, so it stays an inactive template.
        var go = Obj("Bullet", Vector2.zero, prefabs, typeof(SpriteRenderer), typeof(Rigidbody2D));
        go.tag = "Bullet";
        go.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        Hazard<CircleCollider2D>(go, 0.2f);
        return go.AddComponent<Bullet>();
    }

    Shooter Crab(string name, Vector2 at, Transform parent, Bullet bullet)
    {
        // The spawn point is a child half a unit below the crab, so a crab at y 4 launches from y
        // 3.5.
        var shooter = Obj(name, at, parent, typeof(AudioSource)).AddComponent<Shooter>();
        (shooter.bullet, shooter.speed) = (bullet, 0.002f);
        shooter.startPoint = Obj("Spawn", at + Vector2.down * 0.5f, shooter.transform).transform;
        return shooter;
    }

    /// <summary>A crab as placed in a level: shooter, eight-way sprites and a repeater that fires it.</summary>
    CrabSpriteController LookingCrab(Shooter shooter, Transform lookAt, float wait)
    {
        // The four renderers are children taken in the order base, feather, gem and expression;
        // each sheet has eight sprites, indexed by the controller's direction indices.
        var look = shooter.gameObject.AddComponent<CrabSpriteController>();
        var r = Enumerable.Range(0, 4).Select(i => Child(shooter.gameObject, "Renderer", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>()).ToArray();
        (look.lookAt, look.baseRenderer, look.featherRenderer, look.gemRenderer, look.expressionRenderer) = (lookAt, r[0], r[1], r[2], r[3]);
        (look.baseSheet, look.recoilSheet, look.featherSheet, look.gemBaseSheet, look.gemRecoilSheet) = (Sheet("base"), Sheet("recoil"), Sheet("feather"), Sheet("gem"), Sheet("gemRecoil"));
        (look.angrySheet, look.angriestSheet, look.sadSheet) = (Sheet("angry"), Sheet("angriest"), Sheet("sad"));
        // bulletSpawn is the same transform as shooter.startPoint, so moving it to the up, right
        // or left offset also moves where Shoot starts a bullet.
        look.bulletSpawn = shooter.startPoint;
        (look.upBulletSpawn, look.rightBulletSpawn, look.leftBulletSpawn) = (Vector3.up, Vector3.right, new Vector3(-1, 0, 0));
        var repeater = shooter.gameObject.AddComponent<Repeater>();
        (repeater.waits, repeater.action) = (new List<float> { wait }, new UnityEngine.Events.UnityEvent());
        // Each time the repeater fires, it calls the shooter's Shoot.
        repeater.action.AddListener(shooter.Shoot);
        return look;
    }

    /// <summary>With parentisizeMore every shot climbed one level more, until the root threw.</summary>
    [Fact]
    public void ShootersFireInTurnHitThePlayerAndCheckpointLoadClearsBullets()
    {
        MasterShooter master = null;
        Shooter high = null;
        Scene(() =>
        {
            // One bullet template is shared by every crab in this test.
            var bullet = BulletPrefab();
            bullet.lookAtTarget = true;
            // The hierarchy is Room > Enemies > Nest > High, and the master shooter sits on
            // Enemies.
            var enemies = Obj("Enemies", Vector2.zero, Obj("Room", Vector2.zero).transform);
            high = Crab("High", new Vector2(9, 9), Obj("Nest", Vector2.zero, enemies.transform).transform, bullet);
            (high.parentisizeMore, high.withCharge, high.shootableLife) = (true, false, 0.1f);
            master = enemies.AddComponent<MasterShooter>();
            master.shooters = new[] { -2, 0, 2 }.Select(x => Crab("Crab", new Vector2(x, 4), enemies.transform, bullet)).ToList();
            (master.shooters[0].target, master.shooters[0].IncreaseVarCount) = (Player.gameObject, "crab_hits");
            master.shooters[1].enabled = false;
        });
        for (int i = 0; i < 3; i++) high.Shoot();
        // All three shots from High, which sits under Nest, end up parented to Enemies, exactly
        // one level above Nest and no higher.
        Assert.Equal(3, Bullets().Count(b => b.transform.parent == master.transform));
        // Exactly one bullet is expected after the next ShootNext, so High's three shots must be
        // gone within these 1.5 s.
        Run(1.5f);
        float life = Life;
        master.ShootNext();
        // The first ShootNext fires the crab at x -2, which targets the player and counts into
        // "crab_hits".
        var shot = Bullets().Single();
        Run(0.4f);
        Assert.False(shot.GetComponent<SpriteRenderer>().enabled);
        Assert.True(RunUntil(() => Life < life, 2f));
        // The aimed shot costs exactly one point of life and raises the global "crab_hits" counter
        // from 0 to 1.
        Assert.Equal(life - 1, Life);
        Assert.Equal(1, Globals.Variables.GetInt("crab_hits", 0));
        Run(1.5f);
        // Unity's overloaded == makes a destroyed object equal null; the bullet must also be gone
        // from the resettable list, so a checkpoint reset can't reach it.
        Assert.True(shot == null);
        Assert.DoesNotContain(shot, SceneAwaker.instance.registeredResettableObjects);

        // The disabled crab is skipped; the next one fires straight down, beside the player.
        master.ShootNext();
        // The skip uses up a call without firing, so a second ShootNext is needed to reach the
        // crab at x 2.
        Assert.Empty(Bullets());
        master.ShootNext();
        shot = Bullets().Single();
        Run(0.8f);
        // That crab sits at x 2 with no target: the shot keeps x 2 to two decimals and falls below
        // y 3, starting from its spawn at y 3.5.
        Assert.Equal(2f, shot.transform.position.x, 2);
        Assert.True(shot.transform.position.y < 3f);
        // With no target it looks along its flight, straight down.
        Assert.Equal(270f, shot.transform.eulerAngles.z, 1);
        // Loading a checkpoint removes the live bullet after one step.
        CheckpointResetHandler.ResetObjectsOnCheckpointLoad();
        Step();
        Assert.Empty(Bullets());
        // The checkpoint load restores no health.
        Assert.Equal(life - 1, Life);
        NoErrors();
    }

    [Fact]
    public void ASpinningPlayerParriesTheBulletBackAndTheCrabLooksSad()
    {
        CrabSpriteController crab = null;
        Scene(() =>
        {
            var shooter = Crab("Crab", new Vector2(0, 4), Obj("Enemies", Vector2.zero).transform, BulletPrefab());
            // The crab 4 units above the player aims at it, and its repeater fires after a wait of
            // 1.
            shooter.target = Player.gameObject;
            crab = LookingCrab(shooter, Player.transform, 1f);
        });
        float life = Life;
        // The spin input is held and the animator is forced into SpinLoop, so the player is
        // spinning when the shot arrives.
        Spin(true);
        Player.animator.Play("Base Layer.SpinLoop");
        // Waits until the first shot is within 1 unit above the player at the origin.
        Assert.True(RunUntil(() => Bullets().Any() && Bullets()[0].transform.position.y < 1f, 3f));
        var shot = Bullets()[0];
        Run(0.2f);
        Assert.Equal(life, Life);
        // No life was lost and the shot is back above y 1, moving away from the player.
        Assert.True(shot.transform.position.y > 1f);
        Assert.True(crab.expressionRenderer.enabled);
        // The crab, above the player, looks down, so the sad face uses the down index of sadSheet.
        Assert.Equal(crab.sadSheet[crab.downIndex], crab.expressionRenderer.sprite);
        Run(1f);
        // The sad expression is hidden again within one more second.
        Assert.False(crab.expressionRenderer.enabled);
        NoErrors();
    }

    /// <summary>A crab set to face up showed the down sprites until it turned.</summary>
    [Fact]
    public void CrabsFaceTheirTargetInEightSectorsOrTheirFixedFacing()
    {
        CrabSpriteController crab = null, upCrab = null;
        Transform target = null;
        CrabAnimatorUpdater animated = null;
        Scene(() =>
        {
            target = Obj("Target", Vector2.zero).transform;
            // One crab at the origin tracks a movable target while its repeater runs; upCrab has
            // no lookAt target and a fixed facing of Up.
            crab = LookingCrab(Crab("Crab", Vector2.zero, null, BulletPrefab()), target, 100f);
            crab.fixedDirection = Direction.Left;
            upCrab = LookingCrab(Crab("Up Crab", new Vector2(5, 5), null, BulletPrefab()), null, 100f);
            upCrab.fixedDirection = Direction.Up;
            animated = Obj("Animated Crab", Vector2.zero, null, typeof(Animator)).AddComponent<CrabAnimatorUpdater>();
            (animated.facing, animated.expression) = (CrabAnimatorUpdater.FACING.UP_LEFT, CrabAnimatorUpdater.EXPRESSION.SAD);
        });
        // Without a target, upCrab shows its up sprite and moves its spawn to the up offset after
        // the first step.
        Assert.Equal(upCrab.baseSheet[upCrab.upIndex], upCrab.baseRenderer.sprite);
        Assert.Equal(Vector3.up, upCrab.bulletSpawn.localPosition);
        // Indices in counter-clockwise order from 0 degrees, one for each 45-degree sector.
        int[] byAngle = { crab.rightIndex, crab.upRightIndex, crab.upIndex, crab.upLeftIndex, crab.leftIndex, crab.downLeftIndex, crab.downIndex, crab.downRightIndex };
        for (int i = 1; i <= 8; i++)
        {
            // Angles of i * 45 + 20 lie 20 degrees past each sector's centre, inside its
            // 22.5-degree half-width. For example, i = 3 gives 155 degrees, nearest to 135, so
            // upLeft; i = 8 gives 380, which is 20, so right.
            float a = (i * 45 + 20) * Mathf.Deg2Rad;
            target.position = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 3;
            Step();
            Assert.Equal(crab.baseSheet[byAngle[i % 8]], crab.baseRenderer.sprite);
        }
        // The last angle was 20 degrees, so the spawn sits at the right offset.
        Assert.Equal(Vector3.right, crab.bulletSpawn.localPosition);
        // With its repeater disabled, the crab stops following the target and falls back to its
        // fixed Left facing and left spawn, as the next two checks expect.
        crab.GetComponent<Repeater>().enabled = false;
        Step();
        Assert.Equal(crab.baseSheet[crab.leftIndex], crab.baseRenderer.sprite);
        Assert.Equal(new Vector3(-1, 0, 0), crab.bulletSpawn.localPosition);
        // FACING.UP_LEFT is expected to become the Animator float Facing 5, and EXPRESSION.SAD to
        // become Expression -1.
        Assert.Equal((5f, -1f), (animated.GetComponent<Animator>().GetFloat("Facing"), animated.GetComponent<Animator>().GetFloat("Expression")));
        NoErrors();
    }

    [Fact]
    public void ChainedSkeletonDogRoamsThenChargesDashesBitesAndRecovers()
    {
        SkeletonDoggoController dog = null;
        Scene(() =>
        {
            // The post at (0, 7) carries a trigger of radius 4 as the chain's reach and a distance
            // joint of length 3; the dog starts one unit below it.
            var post = Obj("Chain Post", new Vector2(0, 7), null, typeof(DistanceJoint2D));
            var area = post.AddComponent<CircleCollider2D>();
            (area.radius, area.isTrigger, post.GetComponent<DistanceJoint2D>().distance) = (4f, true, 3f);
            var d = Obj("Dog", new Vector2(0, 6), post.transform, typeof(SpriteRenderer), typeof(Animator), typeof(Rigidbody2D));
            d.GetComponent<SpriteRenderer>().sprite = Spr("dog");
            // The dog's bite hazard starts unarmed, yet the final life check expects one hit
            // during the attack cycle.
            Hazard<CircleCollider2D>(d, 0.3f, false);
            dog = d.AddComponent<SkeletonDoggoController>();
            // Fields are set by name through Set, as the inspector would, with four facing
            // colliders as children of the dog.
            Set(dog, "facingColliders", Enumerable.Range(0, 4).Select(i => Child(d, "Facing", typeof(BoxCollider2D)).GetComponent<Collider2D>()).ToArray(),
                "reflectionRenderer", Obj("Reflection", new Vector2(0, 5), d.transform, typeof(SpriteRenderer)).AddComponent<SpriteReflectionRenderer>(), "roamingSpeed", 1f);
            var chain = post.AddComponent<SkeletonDoggoChainController>();
            var link = Obj("Link", Vector2.zero, prefabs, typeof(SpriteRenderer), typeof(Rigidbody2D));
            link.GetComponent<SpriteRenderer>().sprite = Spr("link");
            // Three links are composed from the inactive link template, with their reflections
            // parented under the post's Reflections child.
            Set(chain, "autoComposeChain", true, "numberOfLinks", 3, "chainLinkPrefab", link.GetComponent<Rigidbody2D>(), "linkReflectionsParent", Child(post, "Reflections").transform,
                "chainLinkReflectionPrefab", Obj("Link Reflection", Vector2.zero, prefabs, typeof(SpriteRenderer)).AddComponent<SpriteReflectionRenderer>());
        });
        // Three links a unit apart from the post toward the dog, the last hinged to the dog.
        var links = dog.transform.parent.GetComponentsInChildren<Rigidbody2D>().Where(b => b.name.StartsWith("Link")).ToArray();
        Assert.Equal(new[] { 7f, 6f, 5f }, links.Select(b => b.transform.position.y));
        // The last link is hinged to the dog's own Rigidbody2D.
        Assert.Equal(dog.GetComponent<Rigidbody2D>(), links[2].GetComponent<HingeJoint2D>().connectedBody);
        float life = Life;
        var start = dog.transform.position;
        Run(0.5f);
        Assert.Equal(Dog.IDLE, dog.state);
        // Left alone, the dog stays IDLE but moves while roaming.
        Assert.NotEqual(start, dog.transform.position);
        // Something other than the player walking into the chain's reach starts nothing.
        Obj("Crate", new Vector2(2, 6), null, typeof(Rigidbody2D), typeof(BoxCollider2D));
        Run(0.5f);
        Assert.Equal(Dog.IDLE, dog.state);

        // (0, 3) is exactly 4 units below the post, on the rim of the reach trigger.
        Player.transform.position = new Vector2(0, 3);
        var states = new List<Dog> { dog.state };
        // Records each change of state over 180 steps; at step 30, while charging, the dog must
        // face down toward the player.
        for (int i = 0; i < 180; i++)
        {
            Step();
            if (states.Last() != dog.state) states.Add(dog.state);
            if (i == 30) Assert.Equal(SkeletonDoggoController.FACING.DOWN, dog.facing);
        }
        // The first five distinct states must come in exactly this order.
        Assert.Equal(new[] { Dog.IDLE, Dog.CHARGING, Dog.DASHING, Dog.STOP, Dog.RECOVER }, states.Take(5));
        // A later CHARGING shows the cycle starting again after RECOVER.
        Assert.Contains(Dog.CHARGING, states.Skip(5));
        Assert.Equal(life - 1, Life);
        NoErrors();
    }

    [Fact]
    public void BulletBoyLandsOnThePlayerAndIsDousedOnlyWhileRecovering()
    {
        BulletBoyController boy = null;
        Scene(() =>
        {
            // The root at (0, 2) carries a trigger of radius 4; the body child carries the
            // renderer and a damaging box with sides of 0.8.
            var root = Obj("Bullet Boy", new Vector2(0, 2), null, typeof(CircleCollider2D));
            (root.GetComponent<CircleCollider2D>().isTrigger, root.GetComponent<CircleCollider2D>().radius) = (true, 4f);
            var body = Child(root, "Body", typeof(SpriteRenderer), typeof(SpriteCrossfader), typeof(EasySpriteAnimation));
            // The Jumper moves the body child, not the root.
            root.AddComponent<Jumper>().JumperGameObject = body;
            boy = root.AddComponent<BulletBoyController>();
            (boy.renderer, boy.collider) = (body.GetComponent<SpriteRenderer>(), Hazard<BoxCollider2D>(body, 0.4f));
            // Hits the distance actor detects within 2 units are forwarded to the controller's
            // onHit.
            var actor = boy.actionOnDistanceActor = body.AddComponent<ActionOnDistanceActor>();
            (actor.ActDistance, actor.onHit) = (2f, new UnityEngine.Events.UnityEvent());
            actor.onHit.AddListener(boy.onHit);
            boy.trail = Child(root, "Trail", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            (boy.ShootSpeed, boy.RecoverIfHitStopTime) = (10f, 2f);
            (boy.idleSprites, boy.chargingSprites, boy.wetSprites) = (Sheet("idle"), Sheet("charging"), Sheet("wet"));
            (boy.warningSprite, boy.flyingSprite, boy.landedSprite, boy.coolingSprite) = (Spr("warning"), Spr("flying"), Spr("landed"), Spr("cooling"));
        });
        float life = Life;
        // It starts in Charging with the warning sprite.
        Assert.Equal(Phase.Charging, boy.currentPhase);
        Assert.Equal("warning", boy.renderer.sprite.name);
        // A spin while it charges finds it invincible and changes nothing.
        Run(0.55f);
        // After 0.55 s the player is within the act distance of 2, yet the spin that follows
        // leaves the phase sequence unchanged.
        Assert.True(boy.actionOnDistanceActor.InActRange(Player));
        Spin(true);
        Run(0.2f);
        Spin(false);
        // After the spin, the phases still run Shoot, with the trail playing and the flying
        // sprite, then Recover.
        Assert.True(RunUntil(() => boy.currentPhase == Phase.Shoot, 2f));
        Assert.True(boy.trail.isPlaying && boy.renderer.sprite.name == "flying");
        Assert.True(RunUntil(() => boy.currentPhase == Phase.Recover, 2f));
        // The landing costs exactly one point of life.
        Assert.Equal(life - 1, Life);
        Assert.True(RunUntil(() => boy.currentPhase != Phase.Recover, 1.2f));
        Assert.False(boy.trail.isPlaying);

        // Spun at while recovering from its second landing, it stays wet for the stop time.
        Assert.True(RunUntil(() => boy.currentPhase == Phase.Recover, 3f));
        // The spin lands during the second Recover phase.
        Spin(true);
        Run(0.2f);
        Spin(false);
        // 0.2 s of spinning plus 1.5 s is 1.7 s, still inside RecoverIfHitStopTime of 2, so it
        // must still be recovering.
        Run(1.5f);
        Assert.Equal(Phase.Recover, boy.currentPhase);
        // The wet sheet's sprite at index 2 is showing.
        Assert.Equal("wet2", boy.renderer.sprite.name);
        // It must leave Recover by 2.7 s after the spin, just past the stop time of 2.
        Assert.True(RunUntil(() => boy.currentPhase != Phase.Recover, 1f));
        NoErrors();
    }

    [Fact]
    public void RollinoRollsBouncesOffWallsBurnsThePlayerAndStopsWhileWet()
    {
        RollinoController rollino = null;
        DamageOnTrigger flames = null;
        Scene(() =>
        {
            // A wall 10 wide and 0.5 thick, centred at y 2, so its underside lies at y 1.75.
            Obj("Wall", new Vector2(0, 2), null, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>().size = new Vector2(10, 0.5f);
            // Starts at (3, 0) heading up-left at speed 2, toward the wall.
            var go = Obj("Rollino", new Vector2(3, 0), null, typeof(SpriteRenderer), typeof(Animator), typeof(Rigidbody2D), typeof(CircleCollider2D));
            go.GetComponent<CircleCollider2D>().radius = 0.4f;
            var mover = go.AddComponent<DiagonalMover>();
            (mover.initialDirection, mover.speed) = (DiagonalMover.Direction.UpperLeft, 2f);
            go.AddComponent<RollinoDistanceActor>();
            rollino = go.AddComponent<RollinoController>();
            rollino.wetTime = 1f;
            var fire = Hazard<CircleCollider2D>(Child(go, "Flames"), 0.5f);
            flames = fire.GetComponent<DamageOnTrigger>();
            Set(rollino, "flamingCollider", fire, "wetCollider", Child(go, "Wet", typeof(BoxCollider2D)).GetComponent<Collider2D>(), "flamingSprite", Spr("flaming"), "wetSprite", Spr("wet"),
                "flames", new List<LocalTrailRenderer> { Child(go, "Trail", typeof(LineRenderer)).AddComponent<LocalTrailRenderer>() });
        });
        var trail = rollino.GetComponentInChildren<LineRenderer>();
        float life = Life;
        Run(1.2f);
        var p = rollino.transform.position;
        Run(0.1f);
        // Both coordinates falling means it now moves down-left: the wall above has flipped its
        // vertical direction.
        Assert.True(rollino.transform.position.x < p.x && rollino.transform.position.y < p.y);
        // The flames on its way back toward the origin must burn the player within 2 s.
        Assert.True(RunUntil(() => Life < life, 2f));

        Spin(true);
        // The spin must switch it to WET within half a second.
        Assert.True(RunUntil(() => rollino.state == RollinoController.STATES.WET, 0.5f));
        Spin(false);
        p = rollino.transform.position;
        Run(0.5f);
        // While wet it must not move at all.
        Assert.Equal(p, rollino.transform.position);
        Assert.Equal("wet", SpriteOf(rollino));
        // Wet means the trail is off, the flame hazard is unarmed and its object is inactive.
        Assert.False(trail.enabled || flames.triggerMe || flames.gameObject.activeSelf);
        // With wetTime 1 it must be FLAMING again within a second of the last check, then moving
        // with its trail and armed flames.
        Assert.True(RunUntil(() => rollino.state == RollinoController.STATES.FLAMING, 1f));
        Run(0.1f);
        Assert.NotEqual(p, rollino.transform.position);
        Assert.Equal("flaming", SpriteOf(rollino));
        Assert.True(trail.enabled && flames.triggerMe);
        NoErrors();
    }

    [Fact]
    public void DoubledogBurnsOnlyTheSideItTurnedTo()
    {
        DoubledogController dog = null;
        Scene(() =>
        {
            var go = Obj("Doubledog", new Vector2(0, 3), null, typeof(SpriteRenderer));
            dog = go.AddComponent<DoubledogController>();
            (dog.idleSprite, dog.chargeLeftSprite, dog.chargeRightSprite, dog.fireLeftSprite, dog.fireRightSprite) =
                (Spr("idle"), Spr("chargeLeft"), Spr("chargeRight"), Spr("fireLeft"), Spr("fireRight"));
            // Flame boxes with sides of 1.2 sit 1.5 units to each side of the dog and start
            // unarmed.
            dog.fireLeft = Hazard<BoxCollider2D>(Obj("Fire", new Vector2(-1.5f, 3), go.transform, typeof(ParticleSystem)), 0.6f, false).GetComponent<ParticleSystem>();
            dog.fireRight = Hazard<BoxCollider2D>(Obj("Fire", new Vector2(1.5f, 3), go.transform, typeof(ParticleSystem)), 0.6f, false).GetComponent<ParticleSystem>();
        });
        float life = Life;
        // First the player stands in the flame the dog turns to, then on the other side.
        for (int cycle = 0; cycle < 2; cycle++)
        {
            Assert.True(RunUntil(() => SpriteOf(dog).StartsWith("charge"), 1f));
            bool left = SpriteOf(dog) == "chargeLeft";
            // The player goes to the turned side on cycle 0 and to the other side on cycle 1. For
            // example, if the dog charges left, the player goes to x -1.5 on cycle 0 and to x 1.5
            // on cycle 1.
            Player.transform.position = new Vector2(left == (cycle == 0) ? -1.5f : 1.5f, 3);
            Assert.True(RunUntil(() => SpriteOf(dog).StartsWith("fire"), 0.3f));
            Assert.Equal(left ? "fireLeft" : "fireRight", SpriteOf(dog));
            var (burning, cold) = left ? (dog.fireLeft, dog.fireRight) : (dog.fireRight, dog.fireLeft);
            Assert.True(burning.isPlaying && burning.GetComponent<DamageOnTrigger>().triggerMe);
            Assert.False(cold.isPlaying || cold.GetComponent<DamageOnTrigger>().triggerMe);
            Assert.True(RunUntil(() => SpriteOf(dog) == "idle", 1.6f));
            Assert.False(burning.isPlaying || burning.GetComponent<DamageOnTrigger>().triggerMe);
            // Life stays at life - 1 after both cycles, so only the flame the dog turned to hurts,
            // and the other side never does.
            Assert.Equal(life - 1, Life);
        }
        NoErrors();
    }

    [Fact]
    public void WispSpawnerSendsItsWavesSpirallingOutward()
    {
        Scene(() =>
        {
            var wisp = Obj("Wisp", Vector2.zero, prefabs, typeof(SpriteRenderer));
            Hazard<CircleCollider2D>(wisp, 0.2f);
            var spawner = Obj("Spawner", Vector2.zero).AddComponent<SirBooWispSpawner>();
            // Waves at 1 s with 4 wisps, at 1.5 s with none and at 2 s with 2, all launched from
            // (-1.5, 0).
            Set(spawner, "willOWispPrefab", wisp.AddComponent<SpiralMover>(), "spawnPoint", Obj("Spawn Point", new Vector2(-1.5f, 0)).transform,
                "waves", new[] { (1f, 4), (1.5f, 0), (2f, 2) }.Select(w => new SirBooWispSpawner.WispWave { time = w.Item1, number = w.Item2 }).ToArray());
        });
        float life = Life;
        // At 1.5 s only the first wave exists, and it has been out for 0.5 s.
        Run(1.5f);
        // Half a second out: radius 2 per second, turned 40 degrees per second clockwise, a quarter turn apart.
        var offsets = Object.FindObjectsOfType<SpiralMover>().Select(w => (Vector2)w.transform.position - new Vector2(-1.5f, 0)).ToArray();
        Assert.Equal(4, offsets.Length);
        // After 0.5 s each wisp is expected 1 unit from the spawn point at 40 × 0.5 = 20 degrees
        // plus a multiple of 90, negated for clockwise turning, within 0.1.
        foreach (var a in new[] { 20f, 110f, 200f, 290f })
            Assert.Contains(offsets, o => (o - new Vector2(Mathf.Cos(-a * Mathf.Deg2Rad), Mathf.Sin(-a * Mathf.Deg2Rad))).magnitude < 0.1f);
        // The spreading wave hurts the player exactly once.
        Assert.Equal(life - 1, Life);
        // The empty wave adds none; the last adds two.
        Run(0.7f);
        // At 2.2 s the waves have added 4 + 0 + 2 = 6 wisps.
        Assert.Equal(6, Object.FindObjectsOfType<SpiralMover>().Length);
        NoErrors();
    }

    [Fact]
    public void ExploderTintsThenHurtsOnlyDuringItsDamageFramesAndIsGone()
    {
        Exploder exploder = null;
        SpriteRenderer bomb = null;
        Scene(() =>
        {
            var root = Obj("Rock", new Vector2(1, 0));
            bomb = Child(root, "Bomb", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            var blast = Child(root, "Explosion", typeof(SpriteRenderer));
            blast.GetComponent<SpriteRenderer>().enabled = false;
            var animation = blast.AddComponent<EasySpriteAnimation>();
            animation.sprites = Sheet("boom").Take(6).ToList();
            // The blast hazard starts unarmed and uses manageOnStay.
            Hazard<CircleCollider2D>(blast, 1.5f, false).GetComponent<DamageOnTrigger>().manageOnStay = true;
            exploder = blast.AddComponent<Exploder>();
            (exploder.spriteAnimation, exploder.damageTrigger, exploder.delay, exploder.damageFirstFrame) = (animation, blast.GetComponent<DamageOnTrigger>(), 1f, 2);
            (exploder.objectToColor, exploder.objectsToHide, exploder.objectToDestroy) = (bomb, new List<SpriteRenderer> { bomb }, root);
        });
        float life = Life;
        exploder.Explode();
        Run(0.5f);
        // Halfway through the delay, the bomb's green channel is expected at 0.5.
        Assert.Equal(0.5f, bomb.color.g, 1);
        Run(0.6f);
        // At 1.1 s the blast animation shows but has done no damage, since damage begins only at
        // frame 2.
        Assert.True(exploder.spriteAnimation.GetRenderer().enabled);
        Assert.Equal(life, Life);
        Assert.True(RunUntil(() => !bomb.enabled, 0.2f));
        // The bomb is hidden first, then the damage frames hurt the player.
        Assert.True(RunUntil(() => Life < life, 0.2f));
        // damageLastFrame 99 lies past the sixth and last frame: damage ends there, with the rock.
        Assert.True(RunUntil(() => exploder == null, 0.5f));
        // Even with manageOnStay, the whole blast costs exactly one point of life.
        Assert.Equal(life - 1, Life);
        NoErrors();
    }

    [Fact]
    public void MinibangWaitsForBothFlagsThenRevealsTheNewbornAndHeals()
    {
        MinibangAnimation bang = null;
        GameObject egg = null, baby = null;
        Scene(() =>
        {
            var go = Obj("Minibang", new Vector2(0, 3), null, typeof(SpriteRenderer), typeof(AudioSource));
            var born = Child(go, "Newborn").AddComponent<GameObjectChildrenCollection>();
            (egg, baby) = (Child(born.gameObject, "Egg"), Child(born.gameObject, "Baby"));
            // Both children key on the same "Minibanged" flag: the baby shows when it is true and
            // the egg when it is false.
            born.conditions = new[] { (baby, ConditionType.ParamIsTrue), (egg, ConditionType.ParamIsFalse) }
                .Select(c => new GameObjectChildrenCollection.ChildrenCondition { child = c.Item1, type = c.Item2, parameter = "Minibanged" }).ToList();
            bang = go.AddComponent<MinibangAnimation>();
            (bang.newBorn, bang.audioSource, bang.blackOverlay, bang.firstLight) = (born, go.GetComponent<AudioSource>(), Color.black, Child(go, "Light"));
            bang.firstLight.SetActive(false);
            (bang.firstLightAnimTotalTime, bang.whiteScreenDuration, bang.whiteFadeDuration) = (1f, 0.5f, 0.5f);
        });
        // Life is set low so the heal can be seen; the reveal must leave it at 4.
        Player.life.UpdateValues(2, 5);
        Globals.Variables.SetBool("NPCd7PreMinibanged", true);
        Player.SetCutsceneMode(true);
        bang.BornIfConditionsMet();
        Run(1f);
        // With only one of the two flags set, the attempt sets nothing and clears the cutscene
        // mode the test turned on.
        Assert.False(Player.isCutsceneMode || Globals.Variables.GetBool("Minibanged") || bang.firstLight.activeSelf);
        Assert.True(egg.activeSelf && !baby.activeSelf);

        // Once the second flag is set, the same call runs the whole sequence.
        Globals.Variables.SetBool("NPCd8PreMinibanged", true);
        bang.BornIfConditionsMet();
        Run(0.5f);
        Assert.True(Player.isCutsceneMode && bang.firstLight.activeSelf);
        Assert.True(RunUntil(() => baby.activeSelf, 1.5f));
        Assert.False(egg.activeSelf);
        // At the reveal the overlay is pure white.
        Assert.Equal(Color.white, globals.ScreenOverlay.color);
        Assert.Equal(4f, Life);
        Assert.True(RunUntil(() => !Player.isCutsceneMode, 2f));
        // Once cutscene mode ends, the overlay has faded to under 0.05 alpha.
        Assert.True(globals.ScreenOverlay.color.a < 0.05f);
        NoErrors();
    }

    /// <summary>Init skipped base.Init(), so the snail's own collider never counted for range.</summary>
    [Fact]
    public void WaterSnailStopsWhileWetAndMovesOnWhenDry()
    {
        WaterSnailActor snail = null;
        Scene(() =>
        {
            var a = Obj("Node A", new Vector2(1, 0)).AddComponent<PathNode>();
            (a.duration, a.nextNode) = (4, Obj("Node B", new Vector2(1, 4)).AddComponent<PathNode>());
            var go = Obj("Snail", new Vector2(1, 0), null, typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D));
            go.GetComponent<BoxCollider2D>().size = Vector2.one * 0.6f;
            go.AddComponent<FollowPath>().startNode = a;
            snail = go.AddComponent<WaterSnailActor>();
            (snail.dryTime, snail.dryColor, snail.wetColor) = (1f, Color.white, Color.blue);
        });
        var path = snail.GetComponent<FollowPath>();
        // After 0.5 s on the path the snail is still near the player, within reach of the spin.
        Run(0.5f);
        Spin(true);
        Run(0.1f);
        var stop = snail.transform.position;
        // Watering pauses the path and freezes the animator.
        Assert.True(path.isPaused);
        // The animator speed must be exactly zero.
        Assert.Equal(0f, snail.GetComponent<Animator>().speed);
        // Watering it again while wet does not extend the drying.
        Run(0.5f);
        Assert.Equal(Color.blue, snail.GetComponent<SpriteRenderer>().color);
        Spin(false);
        Run(0.5f);
        // Released at 0.6 s after the first wetting and checked at 1.1 s, past dryTime 1, the
        // snail must move on and have climbed above where it stopped.
        Assert.False(path.isPaused);
        Assert.True(snail.transform.position.y > stop.y);
        Run(0.3f);
        // By 1.4 s its colour is back to the dry white.
        Assert.Equal(Color.white, snail.GetComponent<SpriteRenderer>().color);
        NoErrors();
    }

    [Fact]
    public void AggroAreaBlinksAndResizesUntilInterrupted()
    {
        AggroArea area = null;
        Scene(() =>
        {
            area = Obj("Aggro", Vector2.zero).AddComponent<AggroArea>();
            area.inner = Child(area.gameObject, "Inner", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            area.outer = Child(area.gameObject, "Outer", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            area.color = Color.red;
        });
        // The renderers must be off at 0.3 s, on at 0.6 s and off again at 1.2 s.
        area.Blink(1f, 0.25f, false);
        Run(0.3f);
        Assert.False(area.inner.enabled || area.outer.enabled);
        Run(0.3f);
        Assert.True(area.inner.enabled && area.outer.enabled);
        Run(0.6f);
        Assert.False(area.inner.enabled || area.outer.enabled);

        int called = 0;
        // Grows the radius from 100 to 200 over 1 s, then is interrupted halfway.
        area.ChangeSize(100, 200, 1f);
        Run(0.5f);
        // The interrupt's callback runs once, and the radius stays where it stopped.
        area.InterruptChangeSize(() => called++);
        Run(0.6f);
        // Stopped at 0.5 of 1 s, the radius is expected near 150.
        Assert.InRange(area.radius, 140, 160);
        // The inner scale tracks the radius less 4 pixels over PPU; for example, a radius of 150
        // gives 146 / PPU.
        Assert.Equal(96 / Globals.PPU, area.inner.transform.localScale.x - (area.radius - 100) / Globals.PPU, 3);
        Assert.Equal(1, called);
        // An interrupt with no resize running stops the next one at its first step.
        area.InterruptChangeSize(null);
        area.ChangeSize(50, 300, 1f);
        Run(1f);
        // The pending interrupt stops the 50 to 300 resize at once, so the radius stays at 50.
        Assert.Equal(50, area.radius);
        NoErrors();
    }
}
