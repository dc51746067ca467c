/*
 * The options rows of the main menu are driven by key presses. The first test starts full screen
 * at 1920 by 1080 and changes screen mode, window resolution, language, font and two volume bars.
 * It then calls EngineLoop.Reset, reopens the menu and checks that every choice was restored. The
 * second test covers one volume bar: its starting fill from a saved volume, the upper end reached
 * by keys, and both ends reached by clicks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static MenuTests;

/// <summary>The options rows of the main menu: each applies at once and is kept for the next run.</summary>
public class OptionsTests : GameTest
{
    /// <summary>
    /// Reads the text of a row's Title child.
    /// </summary>
    static string Shown(Selectable row) => row.transform.Find("Title").GetComponent<TextMeshProUGUI>().text;

    /// <summary>
    /// The volume bars in child order; index 0 is the music bar.
    /// </summary>
    static VolumeChanger[] Bars(MenuController menu) => menu.optionsController.GetComponentsInChildren<VolumeChanger>();

    [Fact]
    public void EachOptionCyclesAppliesAtOnceAndIsKeptForTheNextRun()
    {
        Screen.SetResolution(1920, 1080, true);
        var menu = OpenMenu();
        var options = menu.optionsController;
        Press("down", "submit");
        EngineLoop.Run(1.2f);
        Assert.Equal("Screen Mode", Selected());
        Assert.Equal("Full screen", Shown(options.selectableScreenModeOptions));

        Press("right");
        Assert.Equal("Windowed", Shown(options.selectableScreenModeOptions));
        Assert.True(options.selectableWindowResolutionOptions.gameObject.activeSelf);
        Assert.False(options.selectableFullscreenResolutionOptions.gameObject.activeSelf);
        // The screen mode is applied only after time passes, hence the run of 1.1 seconds before
        // fullScreen is checked.
        EngineLoop.Run(1.1f);
        Assert.False(Screen.fullScreen);

        // Windowed mode swaps which resolution row is shown. Right on that row then gives 2560 by
        // 1600.
        Press("down", "right");
        Assert.Equal("Window Resolution", Selected());
        Assert.Equal((2560, 1600), (Screen.width, Screen.height));

        Press("down", "left");
        Assert.Equal("Language", Selected());
        Assert.Equal("Italiano", Shown(options.selectableLanguageOptions));
        Assert.Equal("Nuova partita", menu.newGameButton.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("Finestra", Shown(options.selectableScreenModeOptions));

        Press("down", "right");
        Assert.Equal("Font", Selected());
        // The Font row is reached as the row below Language, and its title is already in Italian.
        Assert.Equal("Leggibile", Shown(options.selectableLanguageOptions.navigation.selectOnDown));
        Assert.Equal("Readable Font", menu.newGameButton.GetComponent<TextMeshProUGUI>().font.name);

        // Submit, Left, Submit on the music bar lowers it one tick, to 0.5. The next bar moves
        // both sfx and voice, to 1.5.
        Press("down", "submit", "left", "submit");
        Assert.Equal("Music", Selected());
        Assert.Equal(0.5f, PersistentManager.instance.bgmVolume);
        Press("down", "submit", "right", "submit");
        Assert.Equal(1.5f, PersistentManager.instance.sfxVolume);
        Assert.Equal(1.5f, PersistentManager.instance.voiceVolume);

        EngineLoop.Reset();
        Screen.SetResolution(1920, 1080, true);
        menu = OpenMenu();
        options = menu.optionsController;
        EngineLoop.Run(0.2f);
        Assert.False(Screen.fullScreen);
        Assert.Equal((2560, 1600), (Screen.width, Screen.height));
        Assert.Equal("Finestra", Shown(options.selectableScreenModeOptions));
        Assert.Equal("2560x1600", Shown(options.selectableWindowResolutionOptions));
        Assert.Equal("Nuova partita", menu.newGameButton.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("Readable Font", menu.newGameButton.GetComponent<TextMeshProUGUI>().font.name);
        // Each tick is worth 0.5, so the saved volumes 0.5 and 1.5 come back as ticks 1 and 3.
        Assert.Equal(new[] { 1, 3 }, System.Array.ConvertAll(Bars(menu), bar => bar.selectedTick));
        Assert.Equal(0.5f, PersistentManager.instance.bgmVolume);
    }

    [Fact]
    public void AVolumeBarShowsTheSavedVolumeAndReachesBothEndsByKeysAndClicks()
    {
        // The music volume is saved before the menu opens, so the bar starts at tick 3 = 1.5 /
        // 0.5, filled to 0.8.
        Prefs.setVolume(AudioType.Music, 1.5f);
        var bar = Bars(OpenMenu())[0];
        Assert.Equal(3, bar.selectedTick);
        Assert.Equal(0.8f, bar.GetComponent<Image>().fillAmount, 3);
        Assert.Equal(1.5f, PersistentManager.instance.bgmVolume);

        EventSystem.current.SetSelectedGameObject(bar.gameObject);
        // Two Rights from tick 3 stop at tick 4 = 2.0, the top of the bar.
        Press("right", "right");
        Assert.Equal(4, bar.selectedTick);
        Assert.Equal(2f, PersistentManager.instance.bgmVolume);

        var bounds = ((RectTransform)bar.transform).GetRectTransformBounds();
        // A click just inside the bar's left edge sets volume 0, and one at its right edge sets
        // tick 4 and volume 2.
        Input.mousePosition = Camera.main.WorldToScreenPoint(bounds.min) + Vector3.right;
        EventSystem.current.Click(bar.gameObject);
        Assert.Equal(0f, PersistentManager.instance.bgmVolume);
        Input.mousePosition = Camera.main.WorldToScreenPoint(bounds.max) + Vector3.right;
        EventSystem.current.Click(bar.gameObject);
        Assert.Equal(4, bar.selectedTick);
        Assert.Equal(2f, PersistentManager.instance.bgmVolume);
    }
}
