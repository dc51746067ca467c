/*
 * Builds a save with dialogue totals and read marks for three scenes, opens the relic menu through
 * the main menu, and checks each entry's count text and its locked or unlocked parts. It then
 * checks that a submit on a locked relic does nothing, and that once every dialogue is read a
 * submit loads the desert relic scene.
 */
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The relic menu shows the dialogues heard in each relic's scenes and enters a complete relic.</summary>
public class RelicTests : GameTest
{
    static string Shown(string entry) => GameObject.Find(entry).transform.Find("percentageText").GetComponent<TextMeshProUGUI>().text;
    static bool Active(string entry, string part) => GameObject.Find(entry).transform.Find(part).gameObject.activeSelf;

    [Fact]
    public void EachEntryShowsTheDialoguesHeardInItsScenesAndOnlyACompleteRelicEntersItsScene()
    {
        SaveTests.NewRun();
        var relics = DialogueRelicsCollector.instance;
        // Totals are kept per scene. RELIC_1 adds Beach and DesertCity, so it shows 2 + 1 read out
        // of 3 + 2, the 3/5 asserted below.
        relics.SaveTotal("00b Beach", 3);
        relics.SaveTotal("04 DesertCity", 2);
        relics.SaveTotal("06 Vulcano", 1);
        relics.SetDialogueRead("00b Beach", "BEACH B1");
        relics.SetDialogueRead("00b Beach", "BEACH B2");
        relics.SetDialogueRead("04 DesertCity", "CITY C1");
        SaveTests.NewRun();

        var mainMenu = MenuTests.OpenMenu();
        mainMenu.ClickRelicsMenu();
        Assert.True(Rooms.Loaded(Scenes.Relics));
        Assert.Equal("3/5", Shown("RELIC_1"));
        Assert.Equal("0/1", Shown("RELIC_SECRET"));
        Assert.Equal("??/??", Shown("COMING_SOON"));
        Assert.True(Active("RELIC_1", "lockedGameObject"));
        Assert.False(Active("RELIC_1", "unlockedGameObject"));
        Assert.True(Active("COMING_SOON", "comingSoonGameObject"));
        Assert.Equal("RELIC_1", EventSystem.current.currentSelectedGameObject.name);

        // Submitting the locked RELIC_1 and waiting three seconds must leave the relics scene
        // active.
        EventSystem.current.Submit();
        EngineLoop.Run(3f);
        Assert.Equal(Scenes.Relics, SceneManager.GetActiveScene().name);

        relics = DialogueRelicsCollector.instance;
        relics.SetDialogueRead("00b Beach", "BEACH B3");
        relics.SetDialogueRead("04 DesertCity", "CITY C2");
        // Three downs from RELIC_1 and a submit take the menu back to the main menu, where the
        // relics menu is opened again to redraw the counts.
        MenuTests.Press("down", "down", "down", "submit");
        Assert.True(Rooms.Loaded(Scenes.MainMenu));
        Object.FindObjectOfType<MenuController>().ClickRelicsMenu();
        Assert.True(Rooms.Loaded(Scenes.Relics));
        Assert.Equal("5/5", Shown("RELIC_1"));
        Assert.True(Active("RELIC_1", "unlockedGameObject"));
        EventSystem.current.Submit();
        Assert.True(Rooms.Loaded(Scenes.DesertRelic));
    }
}
