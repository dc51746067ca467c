/*
 * Option widget that switches between windowed and fullscreen. Choosing a mode saves it and tells
 * OptionsMenuController to show the matching resolution picker and rewire navigation. It then
 * returns focus to this widget, and one second later applies the saved resolution for that mode.
 * Start restores the saved mode the same way, then clears the selection.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class SelectableOptionScreen : SelectableOption<ScreenWindowType>
{
    public SingleLineLocalizer localizer;

    protected override System.Collections.Generic.KeyValuePair<string, ScreenWindowType>[] initValues()
    {
        var keyValuePairs = new System.Collections.Generic.KeyValuePair<string, ScreenWindowType>[]
        {
            new System.Collections.Generic.KeyValuePair<string, ScreenWindowType>("windowed", ScreenWindowType.Windowed),
            new System.Collections.Generic.KeyValuePair<string, ScreenWindowType>("fullscreen", ScreenWindowType.Fullscreen),
        };

        return keyValuePairs;
    }


    protected override void Start()
    {
        base.Start();
        if (Application.isPlaying)
        {
            var current = Prefs.getScreenType();
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].Value == current)
                {
                    selected = i;
                    onSelected(i);
                    EventSystem.current.SetSelectedGameObject(null);
                    break;
                }
            }
        }
    }

    public override void onSelected(int index)
    {
        Debug.Log("Selected Window Type " + index);
        var newType = values[index].Value;
        Prefs.setScreenType(newType);

        // The size comes from the saved value for the new mode's picker. For example, switching to
        // Fullscreen reuses the saved fullscreen resolution.
        Vector2Int newResolution;
        switch (newType)
        {
            case ScreenWindowType.Fullscreen:
                newResolution = Prefs.getFullscreenResolution();
                break;
            default:
                newResolution = Prefs.getWindowedResolution();
                break;
        }

        optionsController.OnChangedScreenWindowType(newType);

        // Puts focus back on this widget after the picker swap.
        OnOptionDeselected(null);
        // newType and newResolution are captured now. If a second choice follows within the
        // second, both delayed calls run in order and the later one wins.
        Utils.ExecuteDelayed(() => { 
            Debug.Log("SetResolution in SeletableOptionScreen (" + this.gameObject.name + ") with newType = " + newType.ToString());
            Screen.SetResolution(newResolution.x, newResolution.y, newType == ScreenWindowType.Fullscreen);
        }, this, 1f);
    }
}
