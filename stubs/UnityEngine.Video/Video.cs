// Stand-in for Unity's UnityEngine.Video (not the real engine): a video player with no decoder. It plays
// as a clock: Prepare (or Play) completes on the next frame and raises prepareCompleted, then time
// advances with game time while playing, and loopPointReached is raised when the clip's length has
// passed (a non-looping player then stops). Its texture is a blank one of the clip's size.
using UnityEngine;

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public double length { get; set; }
        public uint width { get; set; } = 1920;
        public uint height { get; set; } = 1080;
    }

    /// <summary>A MonoBehaviour here (a Behaviour in the engine), so that its clock runs in Update.</summary>
    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        bool preparing;
        Texture frame;

        public VideoClip clip;
        public bool playOnAwake = true;
        public bool isLooping;

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double time { get; set; }
        public double length => clip != null ? clip.length : 0d;
        /// <summary>The current frame; null until prepared.</summary>
        public Texture texture => isPrepared ? frame : null;

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        // Runs in Start rather than Awake, so a clip set right after AddComponent is the one played.
        void Start()
        {
            if (playOnAwake) Play();
        }

        public void Prepare()
        {
            if (!isPrepared && clip != null) preparing = true;
        }

        public void Play()
        {
            Prepare();
            isPlaying = clip != null;
        }

        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = false;
            isPrepared = preparing = false;
            time = 0d;
        }

        void Update()
        {
            if (preparing)
            {
                preparing = false;
                isPrepared = true;
                frame = new Texture { width = (int)clip.width, height = (int)clip.height };
                prepareCompleted?.Invoke(this);
                return;
            }
            if (!isPlaying || !isPrepared) return;
            time += Time.deltaTime;
            if (time < length) return;
            if (isLooping) time -= length;
            else
            {
                time = length;
                isPlaying = false;
            }
            loopPointReached?.Invoke(this);
        }
    }
}
