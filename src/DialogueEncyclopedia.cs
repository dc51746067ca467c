/*
 * Loads dialogue scripts from text assets into one dictionary per language and serves dialogues
 * and mugshot sprites by key. GenerateDialogues parses each language's main asset and merges its
 * common asset into it; the lookup methods build the dictionaries on first use when they are still
 * null. Key lookups use PersistentManager.instance.locale, while index-based access walks the
 * Italian key list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class DialogueEncyclopedia : MonoBehaviour
{
    [Header("Mugshots")]
    public List<string> mughotsActorNames;
    public List<Sprite> mughotsActorSprites;

    [FormerlySerializedAs("asset")]
    public TextAsset asset_ita;
    public TextAsset asset_eng;
    public TextAsset asset_ptbr;

    public TextAsset common_asset_ita;
    public TextAsset common_asset_eng;
    public TextAsset common_asset_ptbr;

    public Dictionary<LANGUAGE, Dictionary<string, Dialogue>> dialogues;

    /// <summary>
    /// The two mugshot lists are parallel; the sprite at the name's index is returned, or null when
    /// the name is absent or has no sprite.
    /// </summary>
    public Sprite GetSprite(string actorName)
    {
        int index = mughotsActorNames.IndexOf(actorName);
        if (index >= 0 && mughotsActorSprites.Count > index)
        {
            return mughotsActorSprites[index];
        }
        return null;
    }

    public static string GetLanguageString(LANGUAGE lang)
    {
        // ENG and any unlisted value give "English".
        switch (lang)
        {
            case LANGUAGE.ITA:
                return "Italiano";
            case LANGUAGE.ENG:
            default:
                return "English";
            case LANGUAGE.PT_BR:
                return "Português (Br)";
        }
    }

    /// <summary>
    /// Rebuilds from scratch; a language whose main asset is unset gets no entry, and its common
    /// asset is then ignored.
    /// </summary>
    public Dictionary<LANGUAGE, Dictionary<string, Dialogue>> GenerateDialogues()
    {
        dialogues = new Dictionary<LANGUAGE, Dictionary<string, Dialogue>> { };

        AddLanguageToDictionary(asset_eng, common_asset_eng, LANGUAGE.ENG, dialogues);
        AddLanguageToDictionary(asset_ita, common_asset_ita, LANGUAGE.ITA, dialogues);
        AddLanguageToDictionary(asset_ptbr, common_asset_ptbr, LANGUAGE.PT_BR, dialogues);

        return dialogues;
    }

    private void AddLanguageToDictionary(TextAsset asset1, TextAsset asset2, LANGUAGE lang, Dictionary<LANGUAGE, Dictionary<string, Dialogue>> dialogues)
    {
        if (asset1 != null)
        {
            var langDictionary = GenerateDialogues(asset1);
            if (asset2 != null)
            {
                langDictionary.AddAll(GenerateDialogues(asset2));
            }

            dialogues.Add(lang, langDictionary);
        }
    }

    /// <summary>
    /// A line containing "{" starts a block keyed by that line with the brace removed and trimmed;
    /// the next line containing "}" closes it. For lines "intro {", "Hello", "}" the key is "intro"
    /// with start and end both 1. A repeated key makes Dictionary.Add throw.
    /// </summary>
    public static Dictionary<string, Dialogue> GenerateDialogues(TextAsset asset)
    {
        var fs = asset.text.Split(new[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.None);
        int start = -1;
        int end = -1;
        string index = "";
        var dictionary = new Dictionary<string, Dialogue>();
        for (int f = 0; f < fs.Length; f++)
        {
            var line = fs[f];
            if (line.Contains("{"))
            {
                start = f + 1;
                index = line.Replace("{", "").Trim();
            }
            if (line.Contains("}"))
            {
                end = f - 1;
                dictionary.Add(index, new Dialogue(index, fs, start, end));
            }
        }

        return dictionary;
    }

    public string GetSingleLineEntry(string index)
    {
        if (dialogues == null)
        {
            GenerateDialogues();
        }
        // A null or blank key returns null.
        if (dialogues != null && index != null && !index.Trim().Equals(""))
        {
            Dialogue d;
            if (dialogues[PersistentManager.instance.locale].TryGetValue(index, out d))
            {
                // Reads the first action of the first line; a non-line entry is logged as an error
                // but its text is still returned.
                if (!d.Lines[0].Actions[0].type.Equals(DialogueAction.Type.Line))
                {
                    Debug.LogError("The index " + index + " doesn't point to a DialogueAction of type Line. This functions should only called to get microcopy for menus");
                }
                return d.Lines[0].Actions[0].text;
            }
            else
            {
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// Refreshes the dialogue's actors before returning it; each call returns the same cached
    /// instance for a key.
    /// </summary>
    public Dialogue GetDialogue(string index)
    {
        if (dialogues == null)
        {
            GenerateDialogues();
        }
        if (dialogues != null && index != null && !index.Trim().Equals(""))
        {
            Dialogue d;
            if (dialogues[PersistentManager.instance.locale].TryGetValue(index, out d))
            {
                d.UpdateActors();
                return d;
            }
        }
        return null;
    }

    /// <summary>
    /// The index is a position in the Italian key list but is resolved in the current locale; a key
    /// missing there makes the indexer throw KeyNotFoundException.
    /// </summary>
    public Dialogue GetDialogueAtIndex(int index)
    {
        string key = DialogueIdFromIndex(index);

        if (dialogues != null && key != null)
        {
            var dialogue = dialogues[PersistentManager.instance.locale][key];
            dialogue.UpdateActors();
            return dialogue;
        }
        return null;
    }


    /// <summary>
    /// Builds the dictionaries on first use; the keys always come from the Italian dictionary.
    /// </summary>
    public string[] DialoguesIds()
    {
        if (dialogues == null)
        {
            GenerateDialogues();
        }
        return dialogues[LANGUAGE.ITA].Keys.ToArray();
    }

    public string DialogueIdFromIndex(int index)
    {
        var ids = DialoguesIds();
        if (index < 0 || index >= ids.Length)
        {
            return null;
        }
        return ids[index];
    }
}
