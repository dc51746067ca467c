using Host;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>J26: the relic menu shows the dialogues heard in each relic's scenes and enters a complete relic.</summary>
public class RelicTests : GameTest
{
    static RelicMenuEntry Entry(RelicMenuEntry.RELIC_ID id, SceneData scene, Transform parent)
    {
        var go = Scenes.Object(id.ToString(), parent, typeof(RectTransform), typeof(Image));
        var entry = go.AddComponent<RelicMenuEntry>();
        Scenes.Set(entry, "id", id);
        Scenes.Set(entry, "scene", scene);
        foreach (var field in new[] { "percentageText", "percentageTextShadow", "numberText", "numberTextShadow" })
            Scenes.Set(entry, field, Scenes.Object(field, go.transform, typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
        foreach (var field in new[] { "lockedGameObject", "comingSoonGameObject", "unlockedGameObject" })
            Scenes.Set(entry, field, Scenes.Object(field, go.transform));
        Scenes.Set(entry, "buzzSound", AudioClip.Create("Buzz", 4410, 1, 44100, false));
        go.AddComponent<Button>().onClick.AddListener(entry.OnClick);
        return entry;
    }

    /// <summary>The relics menu: the desert relic, the secret relic, one coming soon, and the awaker that fades it in.</summary>
    static void RelicsMenu()
    {
        var globals = Scenes.Common();
        var canvas = GameObject.Find("Canvas").transform;
        var menu = Scenes.Object("Relic Menu", canvas).AddComponent<RelicMenu>();
        menu.mainMenuScene = Scenes.MainMenuData;
        menu.overlay = globals.ScreenOverlay;
        Scenes.Set(menu, "fontSwapper", Scenes.Fonts());
        menu.firstRelic = Entry(RelicMenuEntry.RELIC_ID.RELIC_1, Scenes.Data("Desert Relic"), canvas).gameObject;
        Entry(RelicMenuEntry.RELIC_ID.RELIC_SECRET, Scenes.Data("Secret Relic"), canvas);
        Entry(RelicMenuEntry.RELIC_ID.COMING_SOON, null, canvas);
        Scenes.Awaker(Scenes.Data(Scenes.Relics), Vector2.zero);
        globals.gameObject.SetActive(true);
    }

    static string Shown(string entry) => GameObject.Find(entry).transform.Find("percentageText").GetComponent<TextMeshProUGUI>().text;
    static bool Active(string entry, string part) => GameObject.Find(entry).transform.Find(part).gameObject.activeSelf;

    [Fact]
    public void EachEntryShowsTheDialoguesHeardInItsScenesAndOnlyACompleteRelicEntersItsScene()
    {
        SaveTests.NewRun();
        var relics = DialogueRelicsCollector.instance;
        relics.SaveTotal("00b Beach", 3);
        relics.SaveTotal("04 DesertCity", 2);
        relics.SaveTotal("06 Vulcano", 1);
        relics.SetDialogueRead("00b Beach", "BEACH B1");
        relics.SetDialogueRead("00b Beach", "BEACH B2");
        relics.SetDialogueRead("04 DesertCity", "CITY C1");
        SaveTests.NewRun();

        var mainMenu = MenuTests.OpenMenu();
        EngineLoop.SceneBuilders[Scenes.Relics] = RelicsMenu;
        Rooms.Register("Desert Relic", null);
        mainMenu.ClickRelicsMenu();
        Assert.True(Rooms.Loaded(Scenes.Relics));
        Assert.Equal("3/5", Shown("RELIC_1"));
        Assert.Equal("0/1", Shown("RELIC_SECRET"));
        Assert.Equal("??/??", Shown("COMING_SOON"));
        Assert.True(Active("RELIC_1", "lockedGameObject"));
        Assert.False(Active("RELIC_1", "unlockedGameObject"));
        Assert.True(Active("COMING_SOON", "comingSoonGameObject"));
        Assert.Equal("RELIC_1", EventSystem.current.currentSelectedGameObject.name);

        EventSystem.current.Submit();
        EngineLoop.Run(3f);
        Assert.Equal(Scenes.Relics, SceneManager.GetActiveScene().name);

        relics = DialogueRelicsCollector.instance;
        relics.SetDialogueRead("00b Beach", "BEACH B3");
        relics.SetDialogueRead("04 DesertCity", "CITY C2");
        var before = GameObject.Find("RELIC_1");
        SceneManager.LoadScene(Scenes.Relics);
        Assert.True(EngineLoop.RunUntil(() => before == null, 1f));
        EngineLoop.Run(0.2f);
        Assert.Equal("5/5", Shown("RELIC_1"));
        Assert.True(Active("RELIC_1", "unlockedGameObject"));
        EventSystem.current.Submit();
        Assert.True(Rooms.Loaded("Desert Relic"));
    }
}
