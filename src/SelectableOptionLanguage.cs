/*
 * Option widget for the game language. It lists every LANGUAGE value except NOT_SET under its
 * display string. Awake gathers the loaded components that implement ILanguageUpdatable, and Start
 * preselects PersistentManager's locale. Each choice sets the locale, saves it through Prefs,
 * updates the visible label and notifies the gathered components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

public class SelectableOptionLanguage : SelectableOption<LANGUAGE>
{
    public TextMeshProUGUI _TMProText;

    private IEnumerable<ILanguageUpdatable> languageUpdatables;

    protected override System.Collections.Generic.KeyValuePair<string, LANGUAGE>[] initValues()
    {
        var languages = (LANGUAGE[])(Enum.GetValues(typeof(LANGUAGE)));
        // One slot fewer than the enum because NOT_SET is skipped. A separate counter j packs the
        // remaining values without gaps.
        var keyValuePairs = new System.Collections.Generic.KeyValuePair<string, LANGUAGE>[languages.Length - 1];
        var j = 0;

        for (int i = 0; i < languages.Length; i++)
        {
            if (languages[i] != LANGUAGE.NOT_SET)
            {
                keyValuePairs[j] = new System.Collections.Generic.KeyValuePair<string, LANGUAGE>(DialogueEncyclopedia.GetLanguageString(languages[i]), languages[i]);
                j++;
            }
        }

        return keyValuePairs;
    }

    protected override void Awake()
    {
        base.Awake();
        // Collected once here, so components created later are not notified of language changes.
        languageUpdatables = FindObjectsOfType<MonoBehaviour>().OfType<ILanguageUpdatable>();
    }

    protected override void Start()
    {
        base.Start();
        if (Application.isPlaying)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].Value == PersistentManager.instance.locale)
                {
                    selected = i;
                    onSelected(i);
                    break;
                }
            }
        }
    }
    public override void onSelected(int index)
    {
        Debug.Log("Selected: " + values[index].Value);
        PersistentManager.instance.locale = values[index].Value;
        Prefs.setLanguage(values[index].Value);
        _TMProText.text = values[index].Key;

        foreach (var v in languageUpdatables) {
            v.OnLanguageChanged();
        }
    }
}
