using UnityEngine;

/// <summary>
/// Public so it can be attached by app.
/// </summary>
public class TestBGMQueue : MonoBehaviour
{
    /// <summary>
    /// Must hold at least one entry when P is pressed, since element 0 is read directly.
    /// </summary>
    public BackgroundMusicData[] bgmsToQueue;

    /// <summary>
    /// Test queueing.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.P))
        {
            // P plays the first track, then queues the rest after it.
            EnqueueFromStart();
        } 
        if(Input.GetKeyDown(KeyCode.O))
        {
            // O queues every track, including the first, behind whatever is already playing.
            EnqueueBGMs(0);
        }
    }

    /// <summary>
    /// Enqueues all the BGMs from the start.
    /// </summary>
    public void EnqueueFromStart()
    {
        AudioManager.PlayBGM(bgmsToQueue[0], 0f, 1f, false, AudioManager.LOADING_OPTION.SYNCHRONIZE_IF_POSSIBLE);
        // Element 0 is already playing, so queuing starts at 1.
        EnqueueBGMs(1);
    }

    public void EnqueueBGMs(int startIndex)
    {
        for (int i = startIndex; i < bgmsToQueue.Length; i++)
        {
            var bgm = bgmsToQueue[i];            
            AudioManager.EnqueueBGM(bgm);
        }
    }
}
