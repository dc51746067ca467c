using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


/// <summary>
///  A GO trigger that, once the player enters its bounds, plays the looping SFX assigned in the AudioManager's looping SFXs list if not already playing!
///  
///  Has two stop options:
///  
///      - None: ends with the scene if the player doesn't walk away.
///      - This SFX: stops this single looping SFX (even if other areas triggered the same SFX) if the player walks away from the area.
/// </summary>
public class LoopingSFXArea : MonoBehaviour
{
    public enum OnExitBehaviour
    {
        DO_NOTHING,
        STOP_THIS_LOOPING_SFX
    }

    [Header("Data to setup the Looping SFX")]
    public SFXSupportData sfxSetup;

    [Header("----------")]
    [Tooltip("If you want to keep the SFX during the whole scene or if the only mean to exit this area is changing scene: leave this on DO_NOTHING.")]
    public OnExitBehaviour onExitOption;

    [Header("Other Looping SFXs to stop on Entering")]
    public bool stopAllLoopingSFXs;
    public List<LoopingSFXData> specificLoopingSFXtoStop = new List<LoopingSFXData>();
    /// <summary>
    /// A negative value is passed unchanged to AudioManager as the fade-out time for every stop
    /// issued by this area.
    /// </summary>
    public float fadeOutFadeTime = -1;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.CompareTag("Player"))
        {
            return;
        }

        //stop other SFXs...
        if (stopAllLoopingSFXs)
        {
            // When stopAllLoopingSFXs is set, the specific list is ignored entirely.
            AudioManager.StopCachedSFXs(fadeOutFadeTime);
        } else
        {
            for (int i = 0; i < specificLoopingSFXtoStop.Count; i++)
            {
                AudioManager.StopLoopingSFX(specificLoopingSFXtoStop[i].id, fadeOutFadeTime);
            }
        }
        //...and then play the next SFX!
        AudioManager.PlayLoopingSFX(sfxSetup.SFXData.id, sfxSetup.SFXData.clip, sfxSetup.volumeMultiplier * sfxSetup.SFXData.maxVolume, sfxSetup.fadeTime, sfxSetup.volumeOption);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        // The tag check is nested, so with DO_NOTHING non-player colliders never reach it.
        if (onExitOption == OnExitBehaviour.STOP_THIS_LOOPING_SFX)
        {
            if (!other.CompareTag("Player"))
            {
                return;
            }

            // Stops by id, so it also ends the same SFX if another area started it.
            AudioManager.StopLoopingSFX(sfxSetup.SFXData.id, fadeOutFadeTime);
        }
    }
}
