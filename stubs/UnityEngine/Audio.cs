// Stand-in for the Unity engine's audio (not the real engine): there is no sound device. A clip is a
// length; an AudioSource is a clock on the audio time line (AudioSettings.dspTime, which follows the
// unscaled game clock as the engine's audio does): it reports playing until its clip's length has gone
// by, its time advances with its pitch, and volume, pitch and the other settings are kept.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A sound as a length: samples at a frequency.</summary>
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public int channels { get; private set; }
        /// <summary>Seconds: samples / frequency.</summary>
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>A silent clip of the given length in samples (per channel).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public static class AudioSettings
    {
        /// <summary>The audio clock in seconds; it follows the unscaled game clock.</summary>
        public static double dspTime => Time.unscaledTime;
    }

    /// <summary>Plays a clip as a clock, plus one-shots that each last their clip's length.</summary>
    public class AudioSource : Behaviour
    {
        AudioClip clipValue;
        float vol = 1f, pitchValue = 1f;
        bool started, looping;
        double startAt;          // audio time at which the clip is at startOffset
        float startOffset;       // clip position at startAt (or where Play will start)
        readonly List<(AudioClip clip, double end)> oneShots = new List<(AudioClip, double)>();

        static double Now => AudioSettings.dspTime;

        /// <summary>The clip that was last started by Play, PlayScheduled or PlayOneShot (for hosts and tests).</summary>
        public AudioClip lastPlayedClip { get; private set; }
        /// <summary>How many one-shots were played (for hosts and tests).</summary>
        public int oneShotCount { get; private set; }

        /// <summary>A different clip stops what the source was playing.</summary>
        public AudioClip clip
        {
            get => clipValue;
            set
            {
                if (value == clipValue) return;
                clipValue = value;
                started = false;
                startOffset = 0f;
            }
        }
        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
        public float pitch
        {
            get => pitchValue;
            set
            {
                float v = Mathf.Clamp(value, -3f, 3f);
                if (started && Now >= startAt) { startOffset = RawPosition(); startAt = Now; }
                pitchValue = v;
            }
        }
        /// <summary>Turned off while playing, the clip goes on to the end of its current pass.</summary>
        public bool loop
        {
            get => looping;
            set
            {
                if (looping && !value && started && Now >= startAt) { startOffset = time; startAt = Now; }
                looping = value;
            }
        }
        public bool playOnAwake { get; set; } = true;

        /// <summary>
        /// Whether the clip or a one-shot is sounding: from Play (or PlayScheduled) until the clip's length
        /// has gone by (never ending when looping); a disabled source, or one on an inactive object, is silent.
        /// </summary>
        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                if (oneShots.Any(s => s.end > Now)) return true;
                return started && clipValue != null && (loop || Now < startAt || RawPosition() < clipValue.length);
            }
        }

        /// <summary>The playing position in seconds (0 once a non-looping clip has ended).</summary>
        public float time
        {
            get
            {
                if (!started || clipValue == null) return startOffset;
                if (Now < startAt) return startOffset;
                float p = RawPosition();
                float len = clipValue.length;
                if (len <= 0f) return 0f;
                if (loop) return p % len;
                return p < len ? p : 0f;
            }
            set
            {
                float v = Math.Max(0f, value);
                if (clipValue != null) v = Math.Min(v, clipValue.length);
                if (started && Now >= startAt) { startOffset = v; startAt = Now; }
                else startOffset = v;
            }
        }

        public int timeSamples
        {
            get => clipValue == null ? 0 : (int)(time * clipValue.frequency);
            set => time = clipValue == null || clipValue.frequency == 0 ? 0f : (float)value / clipValue.frequency;
        }

        float RawPosition() => startOffset + (float)(Now - startAt) * pitchValue;

        /// <summary>Starts the clip now: from the start, or from the position set on the stopped source.</summary>
        public void Play()
        {
            if (clipValue == null) return;
            if (started) startOffset = 0f;
            started = true;
            startAt = Now;
            lastPlayedClip = clipValue;
        }

        /// <summary>Starts the clip at the given audio time (see AudioSettings.dspTime); it counts as playing from now.</summary>
        public void PlayScheduled(double time)
        {
            if (clipValue == null) return;
            started = true;
            startAt = time;
            lastPlayedClip = clipValue;
        }

        /// <summary>Plays the clip over whatever is playing; it lasts the clip's length at the current pitch.</summary>
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            double duration = pitchValue == 0f ? double.PositiveInfinity : clip.length / Math.Abs(pitchValue);
            oneShots.RemoveAll(s => s.end <= Now);
            oneShots.Add((clip, Now + duration));
            lastPlayedClip = clip;
            oneShotCount++;
        }

        /// <summary>Stops the clip and the one-shots; the position goes back to the start.</summary>
        public void Stop()
        {
            started = false;
            startOffset = 0f;
            oneShots.Clear();
        }
    }
}
