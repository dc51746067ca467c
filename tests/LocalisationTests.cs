/*
 * Switching language or font type changes the visible text. The first test drives this through the
 * pause menu, loading the three language files through Script. It then reads a button label, a
 * global variable and a dialogue line before and after switching, and checks the font names on the
 * menu and the text box. The second test builds a FontSwapper table by hand and applies it to a
 * small hierarchy.
 */
using System.IO;
using System.Runtime.CompilerServices;
using Host;
using TMPro;
using UnityEngine;
using Xunit;
using static MenuTests;

/// <summary>Labels, dialogue and button names follow the chosen language; fonts follow the chosen font type.</summary>
public class LocalisationTests : GameTest
{
    /// <summary>
    /// CallerFilePath makes the compiler pass this source file's path, so the language file is read
    /// from Data/Localisation beside the tests whatever the working directory is. The asset takes
    /// the language code as its name.
    /// </summary>
    static TextAsset Script(string language, [CallerFilePath] string source = "")
    {
        var asset = new TextAsset(File.ReadAllText(Path.Combine(Path.GetDirectoryName(source), "Data", "Localisation", language + ".txt")));
        asset.name = language;
        return asset;
    }

    [Fact]
    public void ChoosingALanguageInThePauseMenuChangesLabelsDialogueAndButtonNamesAndTheFontFollows()
    {
        PauseTests.GameScene(globals =>
        {
            // The variables initializer is added so that move_button already holds a value when
            // the scene starts.
            globals.gameObject.AddComponent<GlobalVariablesInitializer>();
            globals.dialogueEncyclopedia.asset_eng = Script("eng");
            globals.dialogueEncyclopedia.asset_ita = Script("ita");
            globals.dialogueEncyclopedia.asset_ptbr = Script("ptbr");
        });
        PauseTests.PauseKey();
        EngineLoop.Run(0.6f);
        var resume = Object.FindObjectOfType<PauseMenu>().transform.Find("Resume").GetComponent<TextMeshProUGUI>();
        Assert.Equal("Resume", resume.text);
        Assert.Equal("Arrow keys", Globals.Variables.GetString("move_button", null));
        Assert.Equal("Hello.", Globals.DialogueEncyclopedia.GetDialogue("greeting").Lines[0].GetPlainText());

        // Four Downs reach the Language row, and Left changes it to Italian. The label, the
        // variable and the dialogue all change at once.
        Press("down", "down", "down", "down", "left");
        Assert.Equal("Language", Selected());
        Assert.Equal("Riprendi", resume.text);
        Assert.Equal("Tasti freccia", Globals.Variables.GetString("move_button", null));
        Assert.Equal("Ciao.", Globals.DialogueEncyclopedia.GetDialogue("greeting").Lines[0].GetPlainText());

        // One row further down, Right switches the font type. The new font is applied both to the
        // menu labels and to the text box.
        Press("down", "right");
        Assert.Equal("Font", Selected());
        Assert.Equal("Readable Font", resume.font.name);
        Assert.Equal("Readable Font", Globals.TextBoxController.textMeshPro.font.name);
    }

    [Fact]
    public void AFontSwapKeepsEachTextsVariationAndFallsBackToTheFirst()
    {
        var swapper = new FontSwapper();
        var types = new FontSwapper.FontType[2];
        var fonts = new TMP_FontAsset[2, 2];
        for (int t = 0; t < 2; t++)
        {
            types[t] = new FontSwapper.FontType();
            var variations = new FontSwapper.FontType.Asset[2];
            for (int v = 0; v < 2; v++)
            {
                fonts[t, v] = ScriptableObject.CreateInstance<TMP_FontAsset>();
                variations[v] = new FontSwapper.FontType.Asset { tmpFontAsset = fonts[t, v] };
            }
            // The private lists are filled by name through Scenes.Set. Font type t, variation v is
            // fonts[t, v].
            Scenes.Set(types[t], "variations", variations);
        }
        Scenes.Set(swapper, "_fonts", types);
        var root = new GameObject("Texts");
        var bold = Scenes.Object("Bold", root.transform).AddComponent<TextMeshProUGUI>();
        bold.font = fonts[0, 1];
        var unknown = Scenes.Object("Unknown", root.transform).AddComponent<TextMeshPro>();
        unknown.font = ScriptableObject.CreateInstance<TMP_FontAsset>();

        PersistentManager.instance.selectedFontIndex = 1;
        // Bold uses type 0, variation 1 and becomes type 1, variation 1, keeping its variation.
        // Unknown's font is in no type, so it falls back to variation 0 of the selected type.
        swapper.ApplySelectedFontType(root);
        Assert.Same(fonts[1, 1], bold.font);
        Assert.Same(fonts[1, 0], unknown.font);

        PersistentManager.instance.selectedFontIndex = 0;
        swapper.ApplySelectedFontType(root);
        Assert.Same(fonts[0, 1], bold.font);
    }
}
