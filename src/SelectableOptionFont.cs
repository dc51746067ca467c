/*
 * Option widget for the UI font. Its values are the FontSwapper's fonts, each labelled by the
 * font's label key, with the font's index as the value. Start looks for a FontSwapper from the
 * scene UI, then a MenuController, then an InitialScreenController, before base.Start builds the
 * values. Choosing a font saves its index to PlayerPrefs and PersistentManager and raises
 * OptionsMenuController.OnFontTypeSelected, which PauseMenu forwards to the scene UI.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SelectableOptionFont : SelectableOption<int>
{
    public SingleLineLocalizer localizer;
    FontSwapper fontSwapper;

    protected override System.Collections.Generic.KeyValuePair<string, int>[] initValues()
    {
        // fontSwapper must have been found in Start before this runs, since its fonts array sizes
        // the list.
        var keyValuePairs = new System.Collections.Generic.KeyValuePair<string, int>[fontSwapper.fonts.Length];
        for (int i = 0; i < fontSwapper.fonts.Length; i++)
        {
            keyValuePairs[i] = new System.Collections.Generic.KeyValuePair<string, int>(fontSwapper.fonts[i].GetLabelKey(), i);
        }

        return keyValuePairs;
    }

    protected override void Start()
    {
        // Resolved before base.Start because base.Start calls initValues, which reads fontSwapper.
        fontSwapper = null;

        var sceneUI = SceneUI.instance();
        if (sceneUI != null)
        {
            fontSwapper = sceneUI.GetFontSwapper();
        }

        if (fontSwapper == null)
        {
            var menuController = FindObjectOfType<MenuController>();
            if (menuController != null)
            {
                fontSwapper = menuController.GetFontSwapper();
            }
        }

        if (fontSwapper == null)
        {
            var initialScreenController = FindObjectOfType<InitialScreenController>();
            if (initialScreenController != null)
            {
                fontSwapper = initialScreenController.GetFontSwapper();
            }

        }

        base.Start();
        if (Application.isPlaying)
        {
            // Index 0 is used when no font has been saved yet.
            var selectedIndex = PlayerPrefs.GetInt("KeyFontType", 0);
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].Value == selectedIndex)
                {
                    selected = i;
                    onSelected(i);
                    // Clears the EventSystem selection after restoring the saved font.
                    EventSystem.current.SetSelectedGameObject(null);
                    break;
                }
            }
        }
    }
    public override void onSelected(int index)
    {
        int fontIndex = values[index].Value;
        PlayerPrefs.SetInt("KeyFontType", fontIndex);
        PersistentManager.instance.selectedFontIndex = fontIndex;

        // A separate localizer from the title also shows the chosen font's label.
        localizer.dialogueKey = values[index].Key;
        localizer.UpdateText();

        optionsController.OnFontTypeSelected.Invoke();
    }
}
