/*
 * Sets the AspectRatioFitter to match the video. Once the VideoPlayer on the same object has
 * prepared, the ratio is set to the texture's width divided by its height, so 1920x1080 gives
 * about 1.78.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoAspectRatioHandler : MonoBehaviour
{
    private void Awake()
    {
        Debug.Log("Awake at " + Time.time);
        GetComponent<VideoPlayer>().prepareCompleted += OnPrepareCompleted;
    }

    private void OnPrepareCompleted(VideoPlayer videoPlayer)
    {
        Debug.Log("Prepared at " + Time.time);
        var texture = videoPlayer.texture;
        // The sizes are stored as floats so the division keeps its fraction; with integers, 4/3
        // would give 1.
        float width = texture.width;
        float height = texture.height;

        Debug.Log("Video sizes " + width + "x" + height + " ---> " + (width / height));

        GetComponent<AspectRatioFitter>().aspectRatio = width / height;
    }
}
