/*
 * Checks the spin's mana cycle through PlayerManaController and its FillBar. A held spin key
 * drains the gauge and affects actors in range; releasing the key lets the gauge refill, and the
 * bar shows only while the gauge is not full. Build sets two spin sounds, the bar background width
 * and a walk speed before the scene starts, and the asserted numbers follow from these. The second
 * test drains the gauge completely to check the lock.
 */
using Host;
using UnityEngine;
using Xunit;

/// <summary>The spin drains mana and wets what is near; the gauge refills on release and locks when empty.</summary>
public class PlayerManaTests : PlayerSceneTest
{
    PlayerManaController mana;
    FillBar bar;

    void Build(System.Action more = null)
    {
        BuildScene(() =>
        {
            mana = player.GetComponent<PlayerManaController>();
            // Two short silent clips whose names later show that successive spins move through the
            // list.
            mana.SFX_Sounds = new[] { AudioClip.Create("Spin 1", 4410, 1, 44100, false), AudioClip.Create("Spin 2", 4410, 1, 44100, false) };
            bar = mana.ManaBar;
            // The asserted fill width of 1.95 depends on this background width.
            bar.Background.size = new Vector2(2.35f, 0.3f);
            player.GetComponent<PlayerMoveController>().Speed = 4f;
            more?.Invoke();
        });
    }

    [Fact]
    public void HoldingTheSpinKeyDrainsManaAndWetsTheActorsInRangeThenItRefills()
    {
        SpinSpriteChangerActor plant = null;
        ActionOnDistanceActor bell = null;
        int rung = 0;
        var dry = new Sprite { name = "Dry" };
        var wet = new Sprite { name = "Wet" };
        Build(() =>
        {
            // The plant at x 1.2 is within spin reach. The bell at x -3 is not, until the player
            // walks left.
            plant = Actor<SpinSpriteChangerActor>("Plant", new Vector2(1.2f, 0f));
            plant.GetComponent<SpriteRenderer>().sprite = dry;
            Scenes.Set(plant, "wetSprite", wet);
            bell = Actor<ActionOnDistanceActor>("Bell", new Vector2(-3f, 0f));
            bell.onHit = new UnityEngine.Events.UnityEvent();
            bell.onHit.AddListener(() => rung++);
        });
        var renderer = plant.GetComponent<SpriteRenderer>();
        Assert.False(bar.gameObject.activeSelf);

        Action("KeyPress").Press();
        EngineLoop.Run(1f, 0.02f);
        Assert.True(player.animator.GetBool("Spin"));
        // One second of spin takes mana from 5 to 4.
        Assert.Equal(4f, mana.ManaCurrent, 2);
        Assert.True(bar.gameObject.activeSelf);
        Assert.Equal(1.95f, bar.FillSprite.size.x, 2);
        Assert.Same(wet, renderer.sprite);
        Assert.Equal(0, rung);
        // Only one sound starts for the whole held spin.
        Assert.Equal(1, player.GetComponent<AudioSource>().oneShotCount);

        Action("KeyPress").Release();
        EngineLoop.Run(0.3f, 0.02f);
        Assert.False(player.animator.GetBool("Spin"));
        Assert.Same(dry, renderer.sprite);
        EngineLoop.Run(0.8f, 0.02f);
        // Within 1.1 s of release the gauge is full again and the bar is hidden.
        Assert.Equal(5f, mana.ManaCurrent);
        Assert.False(bar.gameObject.activeSelf);

        // The bell rings once however long the spin reaches it; the next spin plays the next sound.
        Walk(Vector2.left, 0.7f);
        EngineLoop.Run(1.1f, 0.02f);
        Action("KeyPress").Press();
        EngineLoop.Run(0.5f, 0.02f);
        Action("KeyPress").Release();
        Assert.Equal(1, rung);
        Assert.Equal("Spin 2", player.GetComponent<AudioSource>().clip.name);
        NoErrors();
    }

    [Fact]
    public void AnEmptyGaugeLocksTheSpinUntilItIsFullAgain()
    {
        Build();
        Action("KeyPress").Press();
        // At one unit per second, 5.1 s of spin empties a full gauge of 5; this locks the spin and
        // tints the fill with the disabled colour.
        EngineLoop.Run(5.1f, 0.02f);
        Assert.False(mana.ManaEnabled);
        Assert.False(player.animator.GetBool("Spin"));
        Assert.Equal(bar.disabledColor, bar.FillSprite.color);

        // Pressing again while it refills does not spin.
        Action("KeyPress").Release();
        EngineLoop.Run(2f, 0.02f);
        Action("KeyPress").Press();
        EngineLoop.Run(1f, 0.02f);
        Assert.False(player.animator.GetBool("Spin"));
        Action("KeyPress").Release();
        // The lock lifts only once the gauge is back at 5.
        Assert.True(EngineLoop.RunUntil(() => mana.ManaEnabled, 3f, 0.02f));
        Assert.Equal(5f, mana.ManaCurrent);

        // Unlocked, the bar blends back to its enabled colour as the next spin shows it.
        Action("KeyPress").Press();
        EngineLoop.Run(0.6f, 0.02f);
        Assert.True(player.animator.GetBool("Spin"));
        Assert.Equal(bar.enabledColor, bar.FillSprite.color);
        NoErrors();
    }
}
