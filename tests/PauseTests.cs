/*
 * Drives the pause flow in a built game scene with simulated input, and asserts on the shared
 * static state it changes: TickUpdate.pause, the player's cutscene mode, and the pause menu's
 * CanvasGroup and selection. GameScene builds and settles the first scene. PauseKey presses and
 * releases the skip-dialogue action. The tests then advance simulated time and read the results.
 * Press and Selected come from MenuTests through the static using.
 */
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using static MenuTests;

/// <summary>The pause key in a game scene: the pause menu, its selection, resume and leaving to the main menu.</summary>
public class PauseTests : GameTest
{
    /// <summary>The first game scene, built as loaded (with more of its objects, if given), with the player free to act.</summary>
    public static Globals GameScene(System.Action<Globals> more = null)
    {
        // Registering the scenes and setting the first one active before building makes the built
        // scene the one SceneManager reports as active.
        Scenes.Register();
        SceneManager.SetActive(Scenes.FirstScene);
        Globals globals = null;
        EngineLoop.BuildScene(() =>
        {
            globals = Scenes.BuildGameScene(Scenes.FirstSceneData, Vector2.zero);
            more?.Invoke(globals);
        });
        // Half a second lets the scene settle; the player must be out of cutscene mode by then, or
        // the pause key would do nothing.
        EngineLoop.Run(0.5f);
        Assert.False(Globals.Player.IsCutsceneMode());
        return globals;
    }

    /// <summary>Presses and lets go of the pause key (the skip-dialogue action, which pauses when there is nothing to skip).</summary>
    public static void PauseKey()
    {
        var key = Globals.Player.GetComponent<PlayerInput>().actions.FindAction("SkipDialogue");
        // A step after each edge gives the press and the release a frame each.
        key.Press();
        EngineLoop.Step();
        key.Release();
        EngineLoop.Step();
    }

    [Fact]
    public void ThePauseKeyStopsTicksAndFadesInTheMenuWhichKeepsItsSelectionAndResumes()
    {
        GameScene();
        int fired = 0;
        // fired counts the repeater's calls, so it acts as a probe of ticking: it must rise before
        // the pause, freeze during it and rise again after resume.
        var repeater = new GameObject("Repeater").AddComponent<Repeater>();
        var action = new UnityEvent();
        action.AddListener(() => fired++);
        repeater.Setup(action, true, 0.1f);
        repeater.locked = false;
        EngineLoop.Run(0.5f);
        Assert.True(fired > 0);

        PauseKey();
        var menu = Object.FindObjectOfType<PauseMenu>();
        var group = menu.GetComponent<CanvasGroup>();
        Assert.True(TickUpdate.pause);
        Assert.True(Globals.Player.IsCutsceneMode());
        EngineLoop.Run(0.2f);
        // Partly faded at 0.2 s and fully opaque by 0.6 s, so the fade is gradual rather than a
        // jump.
        Assert.InRange(group.alpha, 0.1f, 0.9f);
        EngineLoop.Run(0.4f);
        Assert.Equal(1f, group.alpha);
        Assert.Equal("Resume", Selected());
        Assert.Equal("Resume", menu.transform.Find("Resume").GetComponent<TMPro.TextMeshProUGUI>().text);

        int firedWhilePaused = fired;
        Press("down");
        Assert.Equal("Main Menu", Selected());
        EngineLoop.Run(0.2f);
        // Clearing the EventSystem selection by hand; half a second later the menu has restored
        // its last choice, Main Menu, rather than falling back to Resume.
        EventSystem.current.SetSelectedGameObject(null);
        EngineLoop.Run(0.5f);
        Assert.Equal("Main Menu", Selected());
        Assert.Equal(firedWhilePaused, fired);

        Press("up", "submit");
        EngineLoop.Run(0.6f);
        // Unity's overloaded bool turns false once the menu object is destroyed.
        Assert.False(menu);
        Assert.False(TickUpdate.pause);
        Assert.False(Globals.Player.IsCutsceneMode());
        EngineLoop.Run(0.5f);
        Assert.True(fired > firedWhilePaused);
    }

    [Fact]
    public void ThePauseKeyDoesNothingInACutsceneAndMainMenuLeavesTheGame()
    {
        GameScene();
        Globals.Player.SetCutsceneMode(true);
        PauseKey();
        Assert.Null(Object.FindObjectOfType<PauseMenu>());

        Globals.Player.SetCutsceneMode(false);
        PauseKey();
        EngineLoop.Run(0.6f);
        Press("down", "submit");
        // Leaving is asynchronous, so the test waits up to 5 s for the main menu to be active with
        // the loader idle.
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.MainMenu && !SceneLoader.isLoading, 5f));
        Assert.False(TickUpdate.pause);
    }
}
