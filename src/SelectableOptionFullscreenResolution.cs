/*
 * Option widget listing the display's supported resolutions for fullscreen mode, each shown as
 * "WxH". Screen.resolutions can list the same size more than once, one entry per refresh rate, so
 * initValues keeps only the first entry for each size. Start selects the saved fullscreen
 * resolution and applies it. Each choice is saved and passed to Screen.SetResolution, which goes
 * fullscreen only if the saved screen type is Fullscreen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SelectableOptionFullscreenResolution : SelectableOption<Vector2Int>
{
    protected override System.Collections.Generic.KeyValuePair<string, Vector2Int>[] initValues()
    {
        var resolutions = Screen.resolutions;
        var resolutions_ = new Vector2Int[resolutions.Length];
        for (int i = 0; i < resolutions.Length; i++)
        {
            resolutions_[i] = new Vector2Int(resolutions[i].width, resolutions[i].height);
        }

        var keyValuePairs = new List<System.Collections.Generic.KeyValuePair<string, Vector2Int>>();
        // Duplicates are detected by the text key, so two 1920x1080 entries at different refresh
        // rates yield one option.
        var wasIn = new List<string>();
        foreach (var item in resolutions_)
        {
            var key = item.x + "x" + item.y;
            if (!wasIn.Contains(key))
            {
                wasIn.Add(key);
                keyValuePairs.Add(new System.Collections.Generic.KeyValuePair<string, Vector2Int>(key, item));
            }
        }

        return keyValuePairs.ToArray();
    }


    protected override void Start()
    {
        base.Start();
        if (Application.isPlaying)
        {
            var currentR = Prefs.getFullscreenResolution();
            var current = currentR.x + "x" + currentR.y;
            for (int i = 0; i < values.Length; i++)
            {
                // If the saved size is missing from the list, nothing is applied and the title
                // stays on the first entry.
                if (values[i].Key.Equals(current))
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
        Vector2Int desiredResolution = values[index].Value;

        Prefs.setFullscreenResolution(desiredResolution);

        Debug.Log("SetResolution in SeletableOptionFullscreenResolution (" + gameObject.name + ") with newType = " + Prefs.getScreenType().ToString());
        Screen.SetResolution(desiredResolution.x, desiredResolution.y, Prefs.getScreenType() == ScreenWindowType.Fullscreen);
    }

}
