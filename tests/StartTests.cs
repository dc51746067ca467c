/*
 * Plays the title flow on the engine loop: fade-in, Start kept selected, submits into the main
 * menu and then the first scene, and a restart after a reset that skips the title.
 */
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The title screen, Start into the menu, New game into the first scene.</summary>
public class StartTests : GameTest
{
    [Fact]
    public void TitleFadesInThenStartAndNewGameReachTheFirstSceneAndLaterRunsSkipTheTitle()
    {
        Scenes.Start();
        EngineLoop.Run(1f);
        var overlay = Globals.instance().ScreenOverlay;
        // At 1 s the overlay is still over half opaque; by 5 s its alpha is zero to two places.
        Assert.True(overlay.color.a > 0.5f);
        EngineLoop.Run(4f);
        Assert.Equal(0f, overlay.color.a, 2);
        Assert.Equal("Start", EventSystem.current.currentSelectedGameObject.name);

        // With the selection cleared, Start is selected again within 0.2 s.
        EventSystem.current.SetSelectedGameObject(null);
        EngineLoop.Run(0.2f);
        Assert.Equal("Start", EventSystem.current.currentSelectedGameObject.name);

        Scenes.Press("submit");
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.MainMenu, 3f));
        EngineLoop.Run(2f);
        Scenes.Press("submit");
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.FirstScene, 8f));
        // The first scene becomes active before loading ends, so the player position is checked
        // only after SceneLoader.isLoading clears.
        Assert.True(EngineLoop.RunUntil(() => !SceneLoader.isLoading, 3f));
        Assert.Equal(new Vector3(3, -2, 0), Globals.Player.transform.position);

        EngineLoop.Reset();
        Scenes.Start();
        EngineLoop.Run(0.1f);
        Assert.Equal(Scenes.MainMenu, SceneManager.GetActiveScene().name);
    }
}
