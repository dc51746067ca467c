/*
 * These tests cover the main menu as the game opens it. OpenMenu registers the scenes, builds the
 * menu and waits out its fade, and Press feeds keys one frame at a time. Selected and At read the
 * results back. The tests run without a save, with an old save copied into dataDir, and with an
 * unreadable save.dat. Each case checks the Continue button, the conversion messages and where
 * submitting leads.
 */
using System.IO;
using Host;
using Newtonsoft.Json;
using SaveableSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The main menu: its buttons, the options slide, Continue and the old-save conversion.</summary>
public class MenuTests : GameTest
{
    /// <summary>Opens the main menu scene as the game loads it, and lets it fade in.</summary>
    public static MenuController OpenMenu()
    {
        Scenes.Register();
        // The main menu scene is made active before it is built, so the objects created inside
        // BuildScene belong to it.
        SceneManager.SetActive(Scenes.MainMenu);
        MenuController menu = null;
        EngineLoop.BuildScene(() => menu = Scenes.BuildMainMenu());
        // One second covers the menu's fade-in, so input reaches the menu as soon as OpenMenu
        // returns.
        EngineLoop.Run(1f);
        return menu;
    }

    /// <summary>
    /// Returns null when nothing is selected.
    /// </summary>
    public static string Selected() => EventSystem.current.currentSelectedGameObject?.name;

    public static void Press(params string[] keys)
    {
        foreach (var key in keys)
        {
            // Each key is followed by a step, so every key press is handled in its own frame and
            // in order.
            Scenes.Press(key);
            EngineLoop.Step();
        }
    }

    /// <summary>
    /// Returns the group's anchored position; the menu groups are moved by their RectTransform.
    /// </summary>
    static Vector2 At(MovableCanvasObject group) => ((RectTransform)group.transform).anchoredPosition;

    [Fact]
    public void WithoutASaveContinueIsSkippedOptionsSlideInAndOutAndCreditsLoadsItsScene()
    {
        var menu = OpenMenu();
        Assert.Equal("New Game", Selected());
        Assert.Equal("New Game", menu.newGameButton.GetComponent<TextMeshProUGUI>().text);
        // Without a save, Continue isn't interactable, so Down from New Game lands on Options.
        Assert.False(menu.continueButton.interactable);
        Assert.False(menu.saveFileConversionCompleteContainer.activeSelf || menu.saveFileConversionErrorContainer.activeSelf);
        // The options group waits off screen at (0, -900) until Options is submitted, then swaps
        // places with the main group.
        Assert.Equal(new Vector2(0, -900), At(menu.optionGroup));

        Press("down");
        Assert.Equal("Options", Selected());
        Assert.True(menu.optionsButton.transform.Find("Arrow").GetComponent<Image>().enabled);
        Assert.False(menu.newGameButton.transform.Find("Arrow").GetComponent<Image>().enabled);
        // Up from New Game goes to the bottom button, so the selection wraps around.
        Press("up", "up");
        Assert.Equal("Quit", Selected());

        var quitLabel = menu.quitButton.GetComponent<TextMeshProUGUI>();
        // Hovering gives the Quit label another colour, and ending the hover restores white.
        EventSystem.current.Hover(menu.quitButton.gameObject);
        Assert.Equal(new Color(1f, 0.85f, 0.4f), quitLabel.color);
        EventSystem.current.Hover(null);
        Assert.Equal(Color.white, quitLabel.color);

        Press("down", "down", "submit");
        EngineLoop.Run(1.2f);
        Assert.Equal(new Vector2(0, -900), At(menu.mainGroup));
        Assert.Equal(Vector2.zero, At(menu.optionGroup));
        Assert.Equal("Screen Mode", Selected());

        Press("down", "cancel");
        EngineLoop.Run(1.2f);
        Assert.Equal(Vector2.zero, At(menu.mainGroup));
        Assert.Equal(new Vector2(0, -900), At(menu.optionGroup));
        Assert.Equal("New Game", Selected());

        Press("down", "down", "down", "submit");
        // Passes if the Credits scene becomes active within 5 seconds.
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.Credits, 5f));
    }

    [Fact]
    public void AnOldSaveIsConvertedAndShownThenContinueLoadsIt()
    {
        // The old save is in the binary format of the versions up to 1.0: the beach at (5, -1).
        SaveTests.CopyOldSaves(dataDir);

        // Opening the menu runs the conversion, which shows the success message and makes Continue
        // interactable.
        var menu = OpenMenu();
        Assert.True(menu.saveFileConversionCompleteContainer.activeSelf);
        Assert.False(menu.saveFileConversionErrorContainer.activeSelf);
        Assert.Equal("Old save files converted", menu.saveFileConversionCompleteContainer.GetComponent<TextMeshProUGUI>().text);
        Assert.True(menu.continueButton.interactable);

        Press("down");
        Assert.Equal("Continue", Selected());
        Press("submit");
        // Loading has finished only when the first scene is active and SceneLoader is no longer
        // loading; the limit is 8 seconds.
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.FirstScene && !SceneLoader.isLoading, 8f));
        Assert.Equal(new Vector3(5, -1, 0), Globals.Player.transform.position);
    }

    [Fact]
    public void AnOldSaveThatCannotBeReadShowsTheConversionError()
    {
        Directory.CreateDirectory(dataDir);
        // Text that isn't a save is written as save.dat. The menu then shows the error message and
        // keeps Continue disabled.
        File.WriteAllText(Path.Combine(dataDir, "save.dat"), "not a save");

        var menu = OpenMenu();
        Assert.True(menu.saveFileConversionErrorContainer.activeSelf);
        Assert.False(menu.saveFileConversionCompleteContainer.activeSelf);
        Assert.False(menu.continueButton.interactable);
    }
}
