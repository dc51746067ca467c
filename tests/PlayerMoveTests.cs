using System;
using System.Collections.Generic;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A game scene round the fully wired player (Scenes.Common), with what the player's jobs look up
/// besides: PlayerEvents on the game controller, the camera brain with a virtual camera that can
/// shake, the scene's text box, and the action and spin keys
/// wired to their handlers as the project's PlayerInput events wire them.
/// </summary>
public abstract class PlayerSceneTest : GameTest
{
    static readonly List<string> errors = new List<string>();

    static PlayerSceneTest()
    {
        Application.logMessageReceived += (text, trace, type) =>
        {
            if (type == LogType.Exception || type == LogType.Error) errors.Add(text);
        };
    }

    protected Globals globals;
    protected PlayerMainController player;
    protected PlayerInput input;

    protected PlayerSceneTest() => errors.Clear();

    /// <summary>Builds the scene; <paramref name="more"/> adds objects to it before anything wakes.</summary>
    protected void BuildScene(Action more = null)
    {
        EngineLoop.BuildScene(() =>
        {
            globals = Scenes.Common();
            var vcam = new GameObject("Main Virtual Camera", typeof(Cinemachine.CinemachineVirtualCamera)) { tag = "MainVirtualCamera" };
            vcam.AddComponent<Cinemachine.CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain = 0f;
            Scenes.TextBox(globals);
            player = globals.player;
            input = player.GetComponent<PlayerInput>();
            more?.Invoke();
            globals.gameObject.SetActive(true);
        });
        EngineLoop.Step();
    }

    protected InputAction Action(string name) => input.actions[name];

    /// <summary>Holds a direction for the given time, then lets go.</summary>
    protected void Walk(Vector2 direction, float seconds)
    {
        Action("Move").Press(direction);
        EngineLoop.Run(seconds, 0.02f);
        Action("Move").Release();
    }

    protected void Tap(string action)
    {
        Action(action).Press();
        EngineLoop.Step(0.02f);
        Action(action).Release();
        EngineLoop.Step(0.02f);
    }

    protected static void NoErrors() => Assert.True(errors.Count == 0, string.Join("\n", errors));

    /// <summary>An actor the player can use, with a 1x1 collider and the interaction prompt prefab.</summary>
    protected static T Actor<T>(string name, Vector2 position) where T : DistanceActor
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<BoxCollider2D>().size = Vector2.one;
        go.AddComponent<SpriteRenderer>().sprite = new Sprite { name = name };
        var actor = go.AddComponent<T>();
        actor.IB_Prefab = new GameObject("Prompt", typeof(UpDownComponent));
        actor.IB_Offset = new Vector2(0f, 1.5f);
        return actor;
    }

    protected static GameObject Prompt(DistanceActor actor) =>
        actor.transform.childCount > 0 ? actor.transform.GetChild(0).gameObject : null;
}

/// <summary>Walking, facing and using the actors near the player.</summary>
public class PlayerMoveTests : PlayerSceneTest
{
    void SetWalk(float speed = 4f)
    {
        var move = player.move;
        move.Speed = speed;
        move.TimeToFullSpeed = 0.5f;
        move.TimeToFullStop = 0.5f;
        move.AnimationSpeedMultiplier = 1f;
    }

    [Fact]
    public void WalksWithEaseInAndOutAndFacesItsWay()
    {
        BuildScene();
        SetWalk();
        var animator = player.animator;

        Action("Move").Press(Vector2.right);
        EngineLoop.Run(0.1f, 0.02f);
        float early = player.transform.position.x;
        EngineLoop.Run(0.9f, 0.02f);
        float x = player.transform.position.x;
        EngineLoop.Step(0.02f);
        // The ramp is linear: 0.1 s of 0.5 s covers a tenth of what a full-speed 0.1 s would.
        Assert.InRange(early, 0.02f, 0.06f);
        Assert.Equal(4f * 0.02f, player.transform.position.x - x, 3);
        Assert.False(animator.GetBool("Idle"));
        Assert.Equal(1f, animator.GetFloat("SpeedX"));

        // Letting go slows down from the walk speed to a stop over TimeToFullStop: half of 4 x 0.5.
        x = player.transform.position.x;
        Action("Move").Release();
        EngineLoop.Run(0.6f, 0.02f);
        Assert.InRange(player.transform.position.x - x, 0.85f, 1.1f);
        Assert.True(animator.GetBool("Idle"));
        x = player.transform.position.x;
        EngineLoop.Run(0.2f, 0.02f);
        Assert.Equal(x, player.transform.position.x);
        Assert.Equal(Vector2.right, player.move.GetDirection());

        Walk(new Vector2(-1f, 1f), 0.1f);
        Assert.True(player.move.DirectionContainsComponent(Direction.Up) && player.move.DirectionContainsComponent(Direction.Left));
        Assert.Equal(animator.GetFloat("SpeedY"), -animator.GetFloat("SpeedX"));
        NoErrors();
    }

    [Fact]
    public void NearAnActorFacedThePromptShowsAndTheActionKeyUsesIt()
    {
        GenericDistanceActor sign = null;
        int used = 0;
        BuildScene(() =>
        {
            sign = Actor<GenericDistanceActor>("Sign", new Vector2(3f, 0f));
            sign.Type = ActionType.Click;
            sign.Event = new UnityEngine.Events.UnityEvent();
            sign.Event.AddListener(() => used++);
        });
        SetWalk(1f);

        Action("Move").Press(Vector2.right);
        Assert.True(EngineLoop.RunUntil(() => sign.IsActorInRange(), 5f, 0.02f));
        Action("Move").Release();
        EngineLoop.Run(0.6f, 0.02f);
        var prompt = Prompt(sign);
        Assert.True(prompt.activeSelf);
        // The prompt bobs between its offset and 0.1 above it.
        var heights = new HashSet<float>();
        for (int i = 0; i < 50; i++)
        {
            EngineLoop.Step(0.02f);
            heights.Add(Mathf.Round(prompt.transform.localPosition.y * 100f) / 100f);
        }
        Assert.Equal(new HashSet<float> { 1.5f, 1.6f }, heights);

        var click = player.click;
        Action("Click").Press();
        EngineLoop.Step(0.02f);
        Assert.True(click.isActionKeyDown());
        Assert.Equal(0, used);
        Action("Click").Release();
        Assert.Equal(1, used);
        Assert.True(click.isActionKeyPressed());
        EngineLoop.Step(0.02f);
        Assert.False(click.isActionKeyPressed());

        // Turning away keeps the actor in range but hides the prompt.
        Walk(Vector2.up, 0.02f);
        EngineLoop.Step(0.02f);
        Assert.True(sign.IsActorInRange());
        Assert.False(prompt.activeSelf);

        // Out of range the key does nothing.
        Walk(Vector2.left, 1.5f);
        EngineLoop.Run(0.6f, 0.02f);
        Assert.False(sign.IsActorInRange());
        Tap("Click");
        Assert.Equal(1, used);
        NoErrors();
    }

    [Fact]
    public void CutsceneModeBlocksWalkingAndSpinningUntilItEnds()
    {
        BuildScene();
        SetWalk();
        player.SetCutsceneMode(true);
        Action("KeyPress").Press();
        Walk(Vector2.right, 1f);
        Action("KeyPress").Release();
        Assert.Equal(Vector3.zero, player.transform.position);
        Assert.Equal(5f, player.mana.ManaCurrent);
        Assert.False(player.animator.GetBool("Spin"));

        player.SetCutsceneMode(false);
        Assert.False(TickUpdate.pause);
        Walk(Vector2.right, 1f);
        Assert.True(player.transform.position.x > 2f);
        Action("KeyPress").Press();
        EngineLoop.Run(0.5f, 0.02f);
        Assert.True(player.animator.GetBool("Spin"));
        Assert.True(player.mana.ManaCurrent < 5f);
        NoErrors();
    }

    [Fact]
    public void ReactivatedActorKeepsItsPromptSettingAndDeactivatedOneIgnoresTheKey()
    {
        GenericDistanceActor sign = null, statue = null;
        int used = 0;
        BuildScene(() =>
        {
            sign = Actor<GenericDistanceActor>("Sign", new Vector2(1.2f, 0f));
            statue = Actor<GenericDistanceActor>("Statue", new Vector2(0f, 1.2f));
            statue.IB_Active = false;
            foreach (var actor in new[] { sign, statue })
            {
                actor.Type = ActionType.Click;
                actor.Event = new UnityEngine.Events.UnityEvent();
                actor.Event.AddListener(() => used++);
            }
        });
        Walk(Vector2.right, 0.02f);
        EngineLoop.Step(0.02f);
        Assert.True(Prompt(sign).activeSelf);

        sign.Deactivate();
        statue.Deactivate();
        EngineLoop.Step(0.02f);
        Assert.Equal(0, sign.transform.childCount);
        Tap("Click");
        Assert.Equal(0, used);

        sign.Reactivate();
        statue.Reactivate();
        // A prompt that was off before the deactivation stays off when the player faces its actor.
        Walk(Vector2.up, 0.02f);
        EngineLoop.Step(0.02f);
        Assert.False(Prompt(statue).activeSelf);
        Walk(Vector2.right, 0.02f);
        EngineLoop.Step(0.02f);
        Assert.True(Prompt(sign).activeSelf);
        Tap("Click");
        Assert.Equal(1, used);
        NoErrors();
    }
}
