/*
 * Option widget for windowed mode with a fixed list of six sizes, each labelled "WxH". Start
 * restores the saved windowed resolution by matching its text label and applies it. Each choice is
 * saved through Prefs.setWindowedResolution and passed to Screen.SetResolution, going fullscreen
 * only if the saved screen type says so.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SelectableOptionResolution : SelectableOption<Vector2Int>
{
    protected override System.Collections.Generic.KeyValuePair<string, Vector2Int>[] initValues()
    {
        var resolutions = new Vector2Int[]
        {
            new Vector2Int(384, 216),
            new Vector2Int(640, 480),
            new Vector2Int(1024, 768),
            new Vector2Int(1280, 800),
            new Vector2Int(1920, 1080),
            new Vector2Int(2560, 1600)
        };

        var keyValuePairs = new List<System.Collections.Generic.KeyValuePair<string, Vector2Int>>();
        foreach (var item in resolutions)
        {
            keyValuePairs.Add(new System.Collections.Generic.KeyValuePair<string, Vector2Int>(item.x + "x" + item.y, item));
        }

        return keyValuePairs.ToArray();
    }


    protected override void Start()
    {
        base.Start();
        if (Application.isPlaying)
        {
            var currentR = Prefs.getWindowedResolution();
            var current = currentR.x + "x" + currentR.y;
            for (int i = 0; i < values.Length; i++)
            {
                // Matching is by text. A saved size outside the list, such as 1600x900, matches
                // nothing, so nothing is applied and the first entry stays shown.
                if (values[i].Key.Equals(current))
                {
                    selected = i;
                    onSelected(i);
                    return;
                }
            }
        }
    }

    public override void onSelected(int index)
    {
        Vector2Int desiredResolution = values[index].Value;

        Prefs.setWindowedResolution(desiredResolution);

        Debug.Log("SetResolution in SeletableOptionResolution (" + gameObject.name + ") with newType = " + Prefs.getScreenType().ToString());
        Screen.SetResolution(desiredResolution.x, desiredResolution.y, Prefs.getScreenType() == ScreenWindowType.Fullscreen);
    }

}
