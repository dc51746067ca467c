/*
 * Tints the screen overlay to color over duration seconds when the object starts, unless onStart
 * is off.
 */
using UnityEngine;
public class FadeScreen : MonoBehaviour
{
    public bool onStart = true;
    public float duration = 2;
    public Color color = new Color(0f, 0f, 0f, 0f);

    void Start()
    {
        if (onStart)
        {
            TriggerFade();
        }
    }

    void TriggerFade()
    {
        Globals.ChangeScreenOverlay(color, duration);
    }
}
