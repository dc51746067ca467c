/*
 * Switches background music when an object tagged Player enters a 2D trigger, remembering the
 * track that was current so that leaving can restore it when PLAY_PREVIOUS_BGM is chosen. A null
 * BGMData fades the current music out instead.
 */
using UnityEngine;

public class BackgroundMusicArea : MonoBehaviour
{
    public enum OnExitBehaviour { DO_NOTHING, PLAY_PREVIOUS_BGM }

    public AudioManager.LOADING_OPTION bgmLoadingOption;
    public BackgroundMusicData BGMData;
    public float fadeTime;
    public bool fadeOutPreviousBGMCompletelyBeforeFadingIn;
    [Tooltip("If there are adjacent areas that triggers other BGM OR the only mean to exit this area is changing scene: leave this on DO_NOTHING.")]
    public OnExitBehaviour onExitOption;
    BackgroundMusicData previousBGMData;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.CompareTag("Player"))
            return;

        previousBGMData = AudioManager.CurrentBGMData;
        if (BGMData == null)
            AudioManager.FadeBGM(fadeTime);
        else
            AudioManager.PlayBGM(BGMData, fadeTime, BGMData.maxVolume, fadeOutPreviousBGMCompletelyBeforeFadingIn, bgmLoadingOption);
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (onExitOption == OnExitBehaviour.PLAY_PREVIOUS_BGM)
        {
            // Nothing is restored if no track was current on entry.
            if (!other.CompareTag("Player") || previousBGMData == null)
                return;

            // The restored track uses its own maxVolume with this area's fade settings.
            AudioManager.PlayBGM(previousBGMData, fadeTime, previousBGMData.maxVolume, fadeOutPreviousBGMCompletelyBeforeFadingIn, bgmLoadingOption);
        }
    }
}
