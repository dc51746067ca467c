/*
 * Plays one clip on a loop through the attached AudioSource. A new loop starts only when the
 * source is silent. Stopping either halts playback or switches to a clip that plays once without
 * looping.
 */
using UnityEngine;

public class LoopingSoundPlayer : MonoBehaviour
{
    private AudioSource audioSource;
    private bool isPlayingLoopedClip;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();  
    }

    public void PlayLoopedClip(AudioClip clip)
    {
        if (!audioSource.isPlaying)
        {
            isPlayingLoopedClip = true;
            audioSource.loop = true;
            audioSource.clip = clip;
            audioSource.Play();
        }
    }

    public void StopLoopedClip(AudioClip clip = null)
    {
        // Does nothing unless a loop was started by PlayLoopedClip.
        if (isPlayingLoopedClip)
        {
            isPlayingLoopedClip = false;
            audioSource.loop = false;
            if (clip == null)
            {
                audioSource.Stop();
            } 
            else
            {
                audioSource.clip = clip;
                audioSource.Play();
            }
        }
    }
}
