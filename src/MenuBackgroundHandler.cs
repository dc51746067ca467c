/*
 * Pulses bgFadingImage's alpha up and down without end. The timer rises to bgFadingImageDuration
 * and then falls back to 0, and alpha is the timer divided by the duration. With a duration of 3,
 * a timer of 1.5 gives alpha 0.5, and one full cycle takes 6 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuBackgroundHandler : MonoBehaviour
{
    public Image bgFadingImage;
    public float bgFadingImageDuration = 3;
    float bgFadingImageTimer;
    Color bgFadingImageColor;
    int fadeDir = 1;

    // Start is called before the first frame update
    void Start()
    {
        bgFadingImageColor = bgFadingImage.color;
        bgFadingImageColor.a = 0;
        bgFadingImage.color = bgFadingImageColor;
    }

    void Update()
    {
        bgFadingImageTimer += fadeDir * Time.deltaTime;
        bgFadingImageColor.a = bgFadingImageTimer / bgFadingImageDuration;
        bgFadingImage.color = bgFadingImageColor;
        // Alpha is clamped to 1 or 0 at each end before the direction reverses.
        if (bgFadingImageTimer >= bgFadingImageDuration)
        {
            bgFadingImageColor.a = 1;
            bgFadingImage.color = bgFadingImageColor;
            fadeDir = -1;
        }
        else if (bgFadingImageTimer < 0)
        {
            bgFadingImageColor.a = 0;
            bgFadingImage.color = bgFadingImageColor;
            fadeDir = 1;
        }
    }
}
