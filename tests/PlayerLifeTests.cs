/*
 * Builds a player scene with hazards and enemies, and checks the life controller through three
 * views: its current value, the heart row read back as a letter string by Hearts, and animator
 * flags. Build wires five heart Images and the three sprites into PlayerLifeController before the
 * scene starts, so every test begins with five life and a one-unit recoil. Hazard adds a collider
 * and a damage component at a position. Movement is driven by input actions, and time advances in
 * 0.02 s steps so contacts are caught as they happen.
 */
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Hazards and enemies hurt the player, with recoil, invincibility and hearts; death starts the game over.</summary>
public class PlayerLifeTests : PlayerSceneTest
{
    /// <summary>
    /// Hearts compares sprites by reference, so these exact instances must be the ones handed to
    /// the controller.
    /// </summary>
    readonly Sprite full = new Sprite { name = "Full" }, half = new Sprite { name = "Half" }, empty = new Sprite { name = "Empty" };
    Image[] hearts;
    PlayerLifeController life;

    /// <summary>The scene with five hearts in the UI wired to the player's life, and a recoil of one unit.</summary>
    void Build(System.Action more = null)
    {
        BuildScene(() =>
        {
            var row = GameObject.Find("Player Hearts").transform;
            // Five hearts for five life, each heart standing for one unit, as the FFFFE and FFFFH
            // strings show.
            hearts = Enumerable.Range(0, 5).Select(i => Scenes.Object("Heart " + i, row, typeof(Image)).GetComponent<Image>()).ToArray();
            life = player.GetComponent<PlayerLifeController>();
            life.hearts = hearts;
            life.Full = full;
            life.Half = half;
            life.Empty = empty;
            life.Recoil = 1f;
            player.GetComponent<PlayerMoveController>().Speed = 2f;
            more?.Invoke();
        });
    }

    /// <summary>
    /// One letter per heart: '-' for a disabled image, then F, H or E by sprite reference, with any
    /// other sprite also read as E; for example 4.5 life reads FFFFH.
    /// </summary>
    string Hearts() => string.Concat(hearts.Select(h => !h.enabled ? "-" : h.sprite == full ? "F" : h.sprite == half ? "H" : "E"));

    static T Hazard<T>(string name, Vector2 position, bool trigger) where T : Component
    {
        var go = new GameObject(name);
        go.transform.position = position;
        // trigger picks trigger contact for spikes, lava and spray, or solid contact for the crab.
        go.AddComponent<BoxCollider2D>().isTrigger = trigger;
        return go.AddComponent<T>();
    }

    [Fact]
    public void AHazardTakesLifeAndTheHeartsFollow()
    {
        DamageOnTrigger spikes = null;
        Build(() =>
        {
            // Spikes at x 1.5 lie in the path of the player walking right from the origin.
            spikes = Hazard<DamageOnTrigger>("Spikes", new Vector2(1.5f, 0f), true);
            spikes.damage = 1f;
        });
        Assert.Equal("FFFFF", Hearts());

        Action("Move").Press(Vector2.right);
        // Polling every 0.02 s stops as soon as the first hit lands, so exactly one unit is lost.
        Assert.True(EngineLoop.RunUntil(() => life.current < 5f, 3f, 0.02f));
        Action("Move").Release();
        Assert.Equal(4f, life.current);
        Assert.Equal("FFFFE", Hearts());
        Assert.Equal(4f, PersistentManager.instance.currentHealth);
        Assert.True(player.animator.GetBool("Hit"));
        Assert.True(life.isInvicible);
        // Invincibility lasts less than 0.8 s.
        EngineLoop.Run(0.8f, 0.02f);
        Assert.False(life.isInvicible);
        // Standing in the still hazard does not hurt again.
        Assert.Equal(4f, life.current);
        NoErrors();
    }

    [Fact]
    public void AnEnemyContactPushesThePlayerAwayFacingItAndInvincibilityBlocksTheNextTouch()
    {
        Rigidbody2D crab = null;
        Build(() =>
        {
            var hurt = Hazard<HurtOnTouch>("Crab", new Vector2(0f, 3f), false);
            hurt.Damage = 0.5f;
            crab = hurt.gameObject.AddComponent<Rigidbody2D>();
            crab.bodyType = RigidbodyType2D.Kinematic;
        });
        // At 3 units per second downward from y 3, the crab reaches the player at the origin in
        // about a second, well within the 2 s limit.
        crab.velocity = new Vector2(0f, -3f);
        Assert.True(EngineLoop.RunUntil(() => life.current < 5f, 2f, 0.02f));
        Assert.Equal(4.5f, life.current);
        Assert.Equal("FFFFH", Hearts());
        // A nonzero Perlin gain shows that the hit started a camera shake.
        Assert.True(Object.FindObjectOfType<Cinemachine.CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain > 0f);
        // One more step applies the recoil: with Recoil 1 the player moves from y 0 to about y -1.
        EngineLoop.Step(0.02f);
        // Pushed one unit along the hit, and turned toward where it came from.
        Assert.Equal(-1f, player.transform.position.y, 1);
        Assert.Equal(Vector2.up, player.move.GetDirection());

        // The crab walks on through the player within the invincibility time.
        EngineLoop.Run(1.5f, 0.02f);
        // Below y -2 the crab has passed right through the player, yet life is still 4.5.
        Assert.True(crab.position.y < -2f);
        Assert.Equal(4.5f, life.current);
        NoErrors();
    }

    [Fact]
    public void LosingTheLastLifeKillsThePlayerAndStartsTheGameOver()
    {
        GameObject gameOverCamera = null;
        Build(() =>
        {
            var lava = Hazard<DamageOnTrigger>("Lava", new Vector2(1.5f, 0f), true);
            lava.damage = 5f;
            lava.damageType = DamageType.Fire;
            // The tag marks the camera to switch on at death; it starts inactive.
            gameOverCamera = new GameObject("GameOver Camera") { tag = GameOverController.GAME_OVER_CAMERA_TAG };
            var canvas = GameObject.Find("Canvas").transform;
            var gameOver = Scenes.Object("Game Over", canvas).AddComponent<GameOverController>();
            gameOver.blackScreen = Scenes.Object("Black Screen", canvas, typeof(Image)).GetComponent<Image>();
            // One minimal dialogue file serves both languages.
            var file = new TextAsset("{GAME OVER [*]\nGet up?\n}");
            gameOver.gameOverDiaogues = new AreaDialoguesCollection { dialogueFile_eng = file, dialogueFile_ita = file };
        });
        Assert.False(gameOverCamera.activeSelf);

        Action("Move").Press(Vector2.right);
        // Lava deals all five units at once.
        Assert.True(EngineLoop.RunUntil(() => player.isDead, 3f, 0.02f));
        Assert.Equal(0f, life.current);
        Assert.Equal("EEEEE", Hearts());
        Assert.True(player.animator.GetBool("Dead"));
        Assert.True(gameOverCamera.activeSelf);
        Assert.False(Globals.PlayerCollider.enabled);

        // Dead, the player no longer walks and the spin gauge drains away.
        float x = player.transform.position.x;
        EngineLoop.Run(0.5f, 0.02f);
        Assert.Equal(x, player.transform.position.x);
        // The gauge starts at 5, as PlayerManaTests shows, and falls while the player is dead.
        Assert.True(player.mana.ManaCurrent < 5f);
        NoErrors();
    }

    [Fact]
    public void ASpinParriesParryableHitsAndOtherHitsBreakIt()
    {
        DamageOnTrigger spray = null, spikes = null;
        Build(() =>
        {
            spray = Hazard<DamageOnTrigger>("Spray", new Vector2(0f, 3f), true);
            spray.damage = 1f;
            spikes = Hazard<DamageOnTrigger>("Spikes", new Vector2(0f, -3f), true);
            spikes.damage = 1f;
            // Only the spikes are marked not parryable.
            spikes.parryable = false;
            var splash = Scenes.Object("Splash Pivot", player.transform);
            // A splash particle system gives the parry something visible to assert on.
            player.GetComponent<PlayerManaController>().Splash = Scenes.Object("Splash", splash.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        });
        // Holding the spin key starts the spin; the animator runs the spin loop.
        Action("KeyPress").Press();
        EngineLoop.Step(0.02f);
        Assert.True(player.animator.GetBool("Spin"));
        // Playing SpinLoop directly puts the animator in the looping spin before any hazard
        // arrives.
        player.animator.Play("Base Layer.SpinLoop");

        // Moving a hazard onto the player at the origin makes the contact happen in the next step.
        spray.transform.position = Vector2.zero;
        EngineLoop.Step(0.02f);
        Assert.Equal(5f, life.current);
        Assert.True(player.mana.Splash.isPlaying);

        spikes.transform.position = Vector2.zero;
        EngineLoop.Step(0.02f);
        // The non-parryable spikes cost one unit and end the spin.
        Assert.Equal(4f, life.current);
        Assert.False(player.animator.GetBool("Spin"));
        // The animator is returned to Idle by hand to match the broken spin.
        player.animator.Play("Base Layer.Idle");
        EngineLoop.Run(0.3f, 0.02f);
        Assert.False(player.animator.GetBool("Spin"));
        // The spin comes back half a second after it was broken, with the key still held.
        EngineLoop.Run(0.3f, 0.02f);
        Assert.True(player.animator.GetBool("Spin"));
        NoErrors();
    }

    [Fact]
    public void AnEnemysLifeShowsHalfHeartsAndComesBackOnReset()
    {
        // Enemy life is checked without a scene; one Step lets the controller draw its hearts.
        var row = new GameObject("Boss Hearts").transform;
        var enemy = new GameObject("Boss").AddComponent<EnemyLifeController>();
        enemy.hearts = Enumerable.Range(0, 5).Select(i => Scenes.Object("Heart " + i, row, typeof(Image)).GetComponent<Image>()).ToArray();
        hearts = enemy.hearts;
        enemy.Full = full;
        enemy.Half = half;
        enemy.Empty = empty;
        // A total of 4 with five images leaves the fifth disabled, shown as '-'.
        enemy.total = 4;
        enemy.current = 4;
        EngineLoop.Step();
        Assert.Equal("FFFF-", Hearts());
        enemy.Damage(1.5f);
        // 4 - 1.5 = 2.5 gives two full hearts, one half and one empty.
        Assert.Equal("FFHE-", Hearts());
        enemy.Damage(0.1f);
        // With 2.4 left, the third heart holds 0.4 and shows empty, not half.
        Assert.Equal("FFEE-", Hearts());
        Assert.Equal(Resettable.WHEN.ON_LOAD_FROM_CHECKPOINT, enemy.WhenShouldReset());
        // Reset puts current back to total and redraws the hearts.
        enemy.Reset();
        Assert.Equal(4f, enemy.current);
        Assert.Equal("FFFF-", Hearts());
    }
}
