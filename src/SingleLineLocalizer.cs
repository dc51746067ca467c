/*
 * Writes the localized line for dialogueKey, after variable substitution, into a legacy Text
 * and/or TextMeshPro label on the same object. It refreshes on start, on every enable and when the
 * language changes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Runtime.CompilerServices;

public class SingleLineLocalizer : MonoBehaviour, ILanguageUpdatable
{
    private Text _uiText;
    private TextMeshProUGUI _TMProUiText;

    public string dialogueKey;

    void Awake()
    {
        _uiText = GetComponent<Text>();
        _TMProUiText = GetComponent<TextMeshProUGUI>();
    }

    // Start is called before the first frame update
    void Start()
    {
        UpdateText();
    }

    void OnEnable()
    {
        UpdateText();
    }

    public void UpdateText()
    {
        var text = Globals.DialogueEncyclopedia.GetSingleLineEntry(dialogueKey);
        text = Dialogue.ReplaceVariables(text);

        // Either component may be missing, and both are written when both exist.
        if(_uiText != null)
        {
            _uiText.text = text;
        }

        if (_TMProUiText != null)
        {
            _TMProUiText.text = text;
        }
    }

    public void OnLanguageChanged()
    {
        UpdateText();
    }
}
