/*
 * Draws the frame rate and a 50-sample average in the top-right corner, with a version label
 * below. Update smooths the unscaled frame time, and OnGUI turns it into fps and writes it into a
 * ring buffer.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    [Range(0f, 1f)]
    public float percentageHeight = 0.1f;
    float deltaTime = 0.0f;

    void Update()
    {
        // Moves 10% of the way toward each new frame time: from 0.016, a new frame of 0.026 gives
        // 0.017.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
    }

    float[] avg = new float[50];
    int currentIndex = 0;
    float cachedAverage;

    void OnGUI()
    {
        int w = Screen.width, h = (int)(Screen.height * percentageHeight);

        GUIStyle style = new GUIStyle();

        Rect rect = new Rect(0, 0, w, h);
        style.alignment = TextAnchor.UpperRight;
        style.fontSize = h;
        style.normal.textColor = new Color(0.0f, 0.0f, 0.5f, 1.0f);
        float fps = 1.0f / deltaTime;
        avg[currentIndex] = fps;
        float total = 0;
        for (int i = 0; i < avg.Length; i++)
        {
            total += avg[i];
        }
        currentIndex++;
        if (currentIndex >= avg.Length)
        {
            currentIndex = 0;
            // The average refreshes once every 50 OnGUI calls and shows 0 until the first wrap;
            // OnGUI can run several times per frame.
            cachedAverage = total;
        }

        string text = string.Format("{0:0.} fps ({1:0.} avg)",  fps, cachedAverage / avg.Length);
        GUI.Label(rect, text, style);

        rect.y = h;
        GUI.Label(rect, "v 0.65", style);
    }
}
