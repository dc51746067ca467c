/*
 * Runs all game audio from one persistent object: background music on a pool of sources that
 * cross-fade or chain clips sample-accurately, one-shot and looping sound effects on pooled child
 * sources, and volumes scaled by stored settings. Static methods resolve the instance, creating it
 * with its sources on first use, then forward to private methods. Background music keeps one
 * source as main. Playing a new track moves main to a free pool source and fades the old one out,
 * while queued tracks are scheduled on a separate next source that swaps roles with main when the
 * current clip ends. Fades run as coroutines kept in dictionaries by source, so a newer fade can
 * stop an older one on the same source.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    // This class uses a few audio sources indirectly:

    // 1) Multiple OneShot Source audiosources.                   [sfxs1shots]
    // 2) Multiple looping SFX Audiosources (one per sfx).        [sfxsLoops]
    // 3) Two background music SFXs (one for transition purposes) [bgmsSources]  AKA "Main" & "Next"  
    // 4) One voice audiosource.                                  [voice]

    public enum VOLUME_OPTION { OVERRIDE_BY_SETTINGS, MULTIPLY_BY_SETTINGS, USE_AUDIOSOURCE_AS_IS }
    /// <summary>
    /// SYNCHRONIZE_IF_POSSIBLE lets _PlayBGM start a new track at main's current position when it
    /// is the same data being faded or is listed as synchronized with the current data;
    /// ALWAYS_PLAY_FROM_START skips that check.
    /// </summary>
    public enum LOADING_OPTION { SYNCHRONIZE_IF_POSSIBLE, ALWAYS_PLAY_FROM_START }

    #region Singleton
    // Singleton Implementation - required to access this class from multiple scripts!
    private static AudioManager _instance;

    /// <summary>
    /// Lazy accessor behind every static entry point: it first adopts any AudioManager already in
    /// the loaded scenes, and only if none exists creates a persistent object with a new component,
    /// so callers never get null; Init's initialized guard keeps the explicit call from creating
    /// sources twice after Awake.
    /// </summary>
    private static AudioManager instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<AudioManager>();

            if (_instance == null)
            {
                GameObject go = new GameObject("Audio Manager");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<AudioManager>();
                _instance.Init();
            }

            return _instance;
        }
        set {
            _instance = value;
        }
    }

    /// <summary>
    /// The first instance claims the singleton and survives scene loads; it is initialized here
    /// even when a lookup already stored it before this Awake ran. Any later copy destroys itself
    /// and returns before Init, so it never creates audio sources of its own.
    /// </summary>
    void Awake()
    {
        if (_instance == null || _instance == this)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            if (_instance != this)
                Destroy(gameObject);

            return;
        }

        Init();
    }

    /// <summary>
    /// Only the singleton clears the static reference, so a destroyed duplicate leaves it intact
    /// and the next access finds or creates a live manager.
    /// </summary>
    void OnDestroy()
    {
        if (_instance == this)
            _instance = null;
    }

    #endregion

    #region Audio Sources

    /// <summary>
    /// Pool of one-shot sources that only grows; an index into it is what the one-shot PlaySFX
    /// returns.
    /// </summary>
    [SerializeField]
    List<AudioSource>                    sfxs1shots = new List<AudioSource>();

    /// <summary>
    /// Looping sources keyed by caller id; a stopped entry can be handed to a different id, so an
    /// id keeps its source only while it plays or until another id claims it.
    /// </summary>
    [SerializeField]
    Dictionary<string, AudioSource>      sfxsLoops = new Dictionary<string, AudioSource>();

    /// <summary>
    /// The source treated as the playing track; cross-fades and queue swaps point this field at
    /// different objects over time.
    /// </summary>
    [SerializeField]
    AudioSource                          mainBGM;

    /// <summary>
    /// Searched by GetFirstAvailableBGMSource and grown when every member is busy.
    /// </summary>
    [SerializeField]
    List<AudioSource>                    bgmsSources = new List<AudioSource>();

    [SerializeField]
    AudioSource                          voice;

    #endregion

    #region Audio Fields

    /// <summary>
    /// Latest fade coroutine per SFX source, kept so a newer fade, a stop or _StopCachedSFXs can
    /// stop the previous one before it writes the volume again.
    /// </summary>
    Dictionary<AudioSource, IEnumerator> sfxsCoroutines = new Dictionary<AudioSource, IEnumerator>();

    /// <summary>
    /// Fade-out coroutine per BGM source; a source listed here is still fading, is skipped when
    /// picking a free BGM source, and is removed by the fade's callback.
    /// </summary>
    Dictionary<AudioSource, IEnumerator> bgmFadeOutCoroutines = new Dictionary<AudioSource, IEnumerator>();

    /// <summary>
    /// The single fade-in on the current main, stopped before another play sets main's volume.
    /// </summary>
    IEnumerator bgmFadeInCoroutine;

    /// <summary>
    /// Coroutine waiting for the scheduled queue switch; _CancelPreviousQueuedBGMs stops it.
    /// </summary>
    IEnumerator bgmQueueScheduler;

    [SerializeField]
    BackgroundMusicData currentBGMData;

    /// <summary>
    /// Set by FadeBGM and cleared whenever a track is started; it lets _PlayBGM restart the same
    /// data instead of ignoring the request.
    /// </summary>
    [SerializeField]
    bool currentBGMDataIsFading;

    /// <summary>
    /// The head is the track already scheduled on nextBGMas and is dequeued only after the switch
    /// happens.
    /// </summary>
    [SerializeField]
    Queue<BackgroundMusicData> nextBGMsQueue = new Queue<BackgroundMusicData>();

    /// <summary>
    /// Extra source created on first need for scheduled queue playback and swapped with mainBGM at
    /// each switch.
    /// </summary>
    [SerializeField]
    AudioSource nextBGMas;

    [SerializeField]
    [Tooltip("Set this to true if the AudioManager is already initialized in Edit mode")]
    bool                                 initialized = false;

    #endregion

    #region Audio Updaters

    /// <summary>
    /// Components that re-read volume settings; ApplyAudioSettigsToAudioSettingsUpdater pushes to
    /// every one of them.
    /// </summary>
    List<AudioSettingsUpdater> audioSettingsUpdaters = new List<AudioSettingsUpdater>();

    public static void RegisterAudioSettingsUpdater(AudioSettingsUpdater updater)
    {
        instance.audioSettingsUpdaters.Add(updater);
    }

    public static void UnregisterAudioSettingsUpdater(AudioSettingsUpdater updater)
    {
        // Uses the field rather than instance so unregistering during teardown does not create a
        // new manager.
        if (_instance == null)
            return;

        _instance.audioSettingsUpdaters.Remove(updater);
    }

    /// <summary>
    /// Call after the stored volumes change so registered components rescale; main BGM is not among
    /// them and uses UpdateMainBGMVolume.
    /// </summary>
    public static void ApplyAudioSettigsToAudioSettingsUpdater()
    {
        foreach (AudioSettingsUpdater updater in instance.audioSettingsUpdaters)
            updater.UpdateFromAudioSettings();
    }
    #endregion

    #region Volume Updates
    /// <summary>
    /// General volume times the channel volume, e.g. general 0.8 and music 0.5 give 0.4.
    /// </summary>
    public static float BGMvolumeMultiplier {
        get { return PersistentManager.instance.generalVolume * PersistentManager.instance.bgmVolume; }
    }

    public static float SFXvolumeMultiplier{
        get { return PersistentManager.instance.generalVolume * PersistentManager.instance.sfxVolume; }
    }

    public static float VOICEvolumeMultiplier {
        get { return PersistentManager.instance.generalVolume * PersistentManager.instance.voiceVolume; }
    }
    #endregion

    #region BGM Getters
    public static BackgroundMusicData CurrentBGMData
    {
        get {
            return instance.currentBGMData;
        }
    }
    #endregion

    #region Audio Methods
    /// <summary>
    /// Uses a base volume of 1, so the result equals BGMvolumeMultiplier whatever bgmVolume was
    /// earlier given to PlayBGM.
    /// </summary>
    public static void UpdateMainBGMVolume()
    {
        instance.mainBGM.volume = CalculateVolumeBySettings(1f, AudioType.Music, VOLUME_OPTION.MULTIPLY_BY_SETTINGS);
    }

    /// <summary>
    /// Fades the current track to silence and stops it, marking its data as fading so a later
    /// PlayBGM of the same data restarts it rather than being ignored; nothing happens while main
    /// is silent.
    /// </summary>
    public static void FadeBGM(float fadeTime)
    {
        if (instance.mainBGM.isPlaying) {
            instance._FadeOut(instance.mainBGM, fadeTime);
            instance.currentBGMDataIsFading = true;
        }
    }

    /// <summary>
    /// Cancels any queued tracks first; a fadeTime of zero or less, or a silent main, plays bgmData
    /// at once from the start.
    /// </summary>
    public static void PlayBGM(BackgroundMusicData bgmData, float fadeTime, float bgmVolume, bool fadeOutCompletelyBeforeFadingIn = false, LOADING_OPTION loadingOption = LOADING_OPTION.SYNCHRONIZE_IF_POSSIBLE)
    {
        instance._PlayBGM(bgmData, fadeTime, bgmVolume, fadeOutCompletelyBeforeFadingIn, loadingOption);
    }

    /// <summary>
    /// Plays at once when main is idle, otherwise appends to the queue so the track follows the
    /// current clip without a gap.
    /// </summary>
    public static void EnqueueBGM(BackgroundMusicData bgmData)
    {
        instance._EnqueueBGM(bgmData);
    }

    public static void PlaySFX(AudioClip clip, AudioSource source, VOLUME_OPTION volumeOption = VOLUME_OPTION.USE_AUDIOSOURCE_AS_IS)
    {
        instance._PlaySFX(clip, source, volumeOption);
    }

    /// <summary>
    /// Returns the index of the pooled one-shot source that was used.
    /// </summary>
    public static int PlaySFX(AudioClip clip, VOLUME_OPTION volumeOption = VOLUME_OPTION.OVERRIDE_BY_SETTINGS)
    {
        return instance._PlaySFX(clip, volumeOption);
    }

    /// <summary>
    /// Returns the number of looping entries after the call, not an index.
    /// </summary>
    public static int PlayLoopingSFX(string id, AudioClip clip, float volumeMultiplier = 1.0f, float fadeTime = -1f, VOLUME_OPTION volumeOption = VOLUME_OPTION.OVERRIDE_BY_SETTINGS)
    {
        Debug.Log("SFX");
        return instance._PlayLoopingSFX(id, clip, volumeMultiplier, fadeTime, volumeOption);
    }

    /// <summary>
    /// Unknown ids are ignored.
    /// </summary>
    public static void StopLoopingSFX(string id, float fadeTime = -1f)
    {
        instance._StopLoopingSFX(id, fadeTime);
    }

    /// <summary>
    /// Stops every tracked SFX fade first, then stops or fades out the selected groups; a fadeTime
    /// of zero or less stops them immediately.
    /// </summary>
    public static void StopCachedSFXs(float fadeTime = -1f, bool includeOneShotSFXs = true, bool includeSFXsLoops = true)
    {
        instance._StopCachedSFXs(fadeTime, includeOneShotSFXs, includeSFXsLoops);
    }

    /// <summary>
    /// Picks the settings product for audioType, then combines it with sourceVolume: with settings
    /// 0.4 and sourceVolume 0.5, OVERRIDE gives 0.4, MULTIPLY 0.2 and USE_AUDIOSOURCE_AS_IS 0.5. An
    /// audioType not listed keeps a factor of 1.
    /// </summary>
    public static float CalculateVolumeBySettings(float sourceVolume, AudioType audioType, VOLUME_OPTION volumeOption = VOLUME_OPTION.OVERRIDE_BY_SETTINGS)
    {
        float audioVolume = 1;

        switch (audioType)
        {
            case AudioType.Music:
                audioVolume = BGMvolumeMultiplier;
                break;
            case AudioType.Sound:
                audioVolume = SFXvolumeMultiplier;
                break;
            case AudioType.Voice:
                audioVolume = VOICEvolumeMultiplier;
                break;
        }

        switch (volumeOption)
        {
            case VOLUME_OPTION.OVERRIDE_BY_SETTINGS:
                return audioVolume;
            case VOLUME_OPTION.MULTIPLY_BY_SETTINGS:
                return sourceVolume * audioVolume;
            case VOLUME_OPTION.USE_AUDIOSOURCE_AS_IS:
            default:
                return sourceVolume;
        }
    }

    /// <summary>
    /// Playback position of main in seconds, or 0 when it is silent.
    /// </summary>
    internal static float TimeForCurrentBGM()
    {
        if (instance.mainBGM.isPlaying)
            return instance.mainBGM.time;

        return 0f;
    }
    #endregion

    #region BGM Scheduler
    /// <summary>
    /// Arranges for the queue head to start exactly when main's clip ends, timed on the audio DSP
    /// clock instead of frame time.
    /// </summary>
    void _ScheduleNextBGM()
    {

        // With an empty queue, main loops again so the current track continues indefinitely.
        if (nextBGMsQueue.Count == 0) {
            Debug.Log("There are no other BGM in queue! Let's set the mainBGM audio source to loop!");
            mainBGM.loop = true;
            return;
        }

        // Main stops looping, so it ends exactly when the scheduled clip starts.
        mainBGM.loop = false;

        if (nextBGMas == null)
            nextBGMas = GenerateAudioSource("Next Scheduled BGM", true);

        // Remaining time comes from samples: a 44100 Hz clip of 441000 samples played to sample
        // 220500 has 10 - 5 = 5 seconds left.
        double clipTotalDurationInSecs = (double)mainBGM.clip.samples / (double)mainBGM.clip.frequency;
        double inLoopClipCurrentDurSecs = (double)mainBGM.timeSamples / (double)mainBGM.clip.frequency;

        double timeLeftForLoop = clipTotalDurationInSecs - inLoopClipCurrentDurSecs;
        BackgroundMusicData nextBGMData = nextBGMsQueue.Peek();

        nextBGMas.clip = nextBGMData.clip;
        // The scheduled source copies main's current volume and gets no fade-in.
        nextBGMas.volume = mainBGM.volume;
        nextBGMas.PlayScheduled(AudioSettings.dspTime + timeLeftForLoop);

        // The switch coroutine waits 0.1 s past the scheduled start, so the bookkeeping runs after
        // the new clip is already audible.
        bgmQueueScheduler = DequeueBGMAndScheduleNext((float)timeLeftForLoop + 0.1f);
        StartCoroutine(bgmQueueScheduler);
    }

    /// <summary>
    /// Swaps the roles of main and next once the scheduled clip has begun, keeping the object names
    /// tied to the role rather than the source, then schedules the following queued track.
    /// </summary>
    IEnumerator DequeueBGMAndScheduleNext(float wait)
    {
        yield return new WaitForSeconds(wait);

        mainBGM.Stop();
        mainBGM.loop = true;

        string mainName = mainBGM.gameObject.name;
        string nextName = nextBGMas.gameObject.name;

        AudioSource tmp = mainBGM;
        mainBGM = nextBGMas;
        nextBGMas = tmp;

        mainBGM.gameObject.name = mainName;
        nextBGMas.gameObject.name = nextName;

        // The head leaves the queue only now, so while waiting the count stays at least 1 and
        // _EnqueueBGM does not schedule a second time.
        currentBGMData = nextBGMsQueue.Dequeue();

        _ScheduleNextBGM();
    }

    /// <summary>
    /// Stops the pending switch, drops queued tracks, stops the scheduled source and lets main
    /// loop, so a direct play starts from a settled state.
    /// </summary>
    void _CancelPreviousQueuedBGMs()
    {
        if (bgmQueueScheduler != null)
            StopCoroutine(bgmQueueScheduler);

        nextBGMsQueue.Clear();
        mainBGM.loop = true;

        if (nextBGMas != null)
            nextBGMas.Stop();
    }
    #endregion

    #region BGM Methods
    void _EnqueueBGM(BackgroundMusicData bgmData)
    {
        // Idle main: start immediately with no queue and no volume change.
        if (!mainBGM.isPlaying)
        {
            // One-Shot Play
            mainBGM.Stop();
            mainBGM.clip = bgmData.clip;
            mainBGM.Play();
            currentBGMData = bgmData;
            currentBGMDataIsFading = false;
            return;
        }

        nextBGMsQueue.Enqueue(bgmData);
        // Only the first queued entry triggers scheduling; later ones wait until
        // DequeueBGMAndScheduleNext reaches them.
        if (nextBGMsQueue.Count == 1)
            _ScheduleNextBGM();
    }

    void _PlayBGM(BackgroundMusicData bgmData, float fadeTime, float bgmVolume, bool fadeOutCompletelyBeforeFadingIn = false, LOADING_OPTION loadingOption = LOADING_OPTION.SYNCHRONIZE_IF_POSSIBLE)
    {
        _CancelPreviousQueuedBGMs();

        // The caller's track volume scaled by music settings, e.g. 0.5 with a settings product of
        // 0.4 gives 0.2.
        float volume = CalculateVolumeBySettings(bgmVolume, AudioType.Music, VOLUME_OPTION.MULTIPLY_BY_SETTINGS);

        // Immediate path: reuses main in place, from the start, with no fade.
        if (!mainBGM.isPlaying || fadeTime <= 0)
        {
            // One-Shot Play
            mainBGM.Stop();
            mainBGM.volume = volume;
            mainBGM.clip = bgmData.clip;
            mainBGM.time = 0;
            mainBGM.Play();

            // In case we fade in the same BGM before this play to be finished
            if (bgmFadeOutCoroutines.ContainsKey(mainBGM))
            {
                StopCoroutine(bgmFadeOutCoroutines[mainBGM]);
                bgmFadeOutCoroutines.Remove(mainBGM);
            }

            // A fade-in still running on main would keep overwriting the volume just set.
            if (bgmFadeInCoroutine != null)
                StopCoroutine(bgmFadeInCoroutine);

            currentBGMData = bgmData;
            currentBGMDataIsFading = false;
            return;
        }

        // Start offset in seconds for the new track; when synchronizing it is main's current
        // position so both tracks stay aligned, and asking again for the same data while it is not
        // fading does nothing.
        double delay = 0;
        if (loadingOption == LOADING_OPTION.SYNCHRONIZE_IF_POSSIBLE && currentBGMData != null) {
            if (bgmData == currentBGMData)
            {
                if (currentBGMDataIsFading)
                    delay = (double)mainBGM.timeSamples / (double)mainBGM.clip.frequency;
                else
                    return;
            }
            else if(currentBGMData.synchronizedTransitionsBGMs.Contains(bgmData))
                delay = (double)mainBGM.timeSamples / (double)mainBGM.clip.frequency;

        }
        if (bgmFadeInCoroutine != null)
            StopCoroutine(bgmFadeInCoroutine);

        
        if (fadeTime < 0.15f)
        {
            Debug.Log("Fade Time > 0 but also < 0.15f! It's too little, it will be set to 0.15f!");
            fadeTime = 0.15f;
        }

        // The new source starts 0.1 s later on the DSP clock and its position is advanced by the
        // same amount, so a synchronized track at 12.0 s starts at 12.1 s, matching where the old
        // one will be.
        double minDelay = 0.1;
        delay += minDelay;

        // Sequential mode: the new source waits the whole fadeTime, starts from the beginning at
        // full volume and gets no fade-in.
        if (fadeOutCompletelyBeforeFadingIn)
        {
            delay = 0;
            minDelay = fadeTime;
        }

        // A source that is idle, is not the queue's next source and is not still fading out; a new
        // one is created if none qualifies.
        AudioSource newMainBGM = GetFirstAvailableBGMSource();

        newMainBGM.clip = bgmData.clip;
        newMainBGM.volume = fadeOutCompletelyBeforeFadingIn ? volume : 0f;
        newMainBGM.PlayScheduled(AudioSettings.dspTime + minDelay);
        newMainBGM.time = (float)delay;

        // Fade Current BGM Out; Fade New BGM In

        AudioSource previousMainBGM = mainBGM;
        // After the swap, newMainBGM names the old main, which is the one faded out below.
        mainBGM = newMainBGM;
        newMainBGM = previousMainBGM;

        currentBGMData = bgmData;
        currentBGMDataIsFading = false;

        _FadeOut(newMainBGM, fadeTime);

        if (fadeOutCompletelyBeforeFadingIn == false)
        {
            bgmFadeInCoroutine = FadeAudioSource(mainBGM, 0.0f, volume, fadeTime);
            StartCoroutine(bgmFadeInCoroutine);
        }
    }

    /// <summary>
    /// Fades to silence and stops the source, replacing any fade-out already tracked for it so two
    /// fades never fight over its volume; the entry is removed when the fade completes.
    /// </summary>
    void _FadeOut(AudioSource audioSource, float fadeTime, System.Action callback = null)
    {
        IEnumerator coroutine = FadeAudioSource(audioSource, audioSource.volume, 0f, fadeTime, () =>
        {
            audioSource.Stop();

            if (bgmFadeOutCoroutines.ContainsKey(audioSource))
                bgmFadeOutCoroutines.Remove(audioSource);

            if (callback != null)
                callback();

        });

        if (!bgmFadeOutCoroutines.ContainsKey(audioSource))
            bgmFadeOutCoroutines.Add(audioSource, coroutine);
        else
        {
            StopCoroutine(bgmFadeOutCoroutines[audioSource]);
            bgmFadeOutCoroutines[audioSource] = coroutine;
        }

        StartCoroutine(coroutine);
    }
    #endregion

    #region SFX Methods
    /// <summary>
    /// The new volume is stored on the source and becomes the base for the next call: with settings
    /// 0.4, MULTIPLY turns 1 into 0.4 and then 0.16.
    /// </summary>
    void _PlaySFX(AudioClip clip, AudioSource source, VOLUME_OPTION volumeOption = VOLUME_OPTION.USE_AUDIOSOURCE_AS_IS)
    {
        source.volume = CalculateVolumeBySettings(source.volume, AudioType.Sound, volumeOption);
        source.PlayOneShot(clip);
    }

    /// <summary>
    /// Reuses the first silent pooled source, else appends a new one, so a source still playing an
    /// earlier one-shot is not interrupted.
    /// </summary>
    int _PlaySFX(AudioClip clip, VOLUME_OPTION volumeOption = VOLUME_OPTION.OVERRIDE_BY_SETTINGS)
    {
        int sfxsAmount = sfxs1shots.Count;

        for (int i = 0; i < sfxsAmount; i++)
            if (!sfxs1shots[i].isPlaying)
            {
                instance._PlaySFX(clip, sfxs1shots[i], volumeOption);
                return i;
            }

        // The new source's index equals the old count, e.g. a fourth source gets index 3.
        sfxs1shots.Add(GenerateAudioSource("SFX #" + sfxsAmount, false));
        instance._PlaySFX(clip, sfxs1shots[sfxsAmount], volumeOption);
        return sfxsAmount;
    }

    /// <summary>
    /// Three cases: an id already playing only changes its volume, fading if fadeTime &gt; 0, and
    /// keeps its clip; a known but stopped id restarts its source with the new clip; a new id takes
    /// over any stopped source under another id or creates one.
    /// </summary>
    int _PlayLoopingSFX(string id, AudioClip clip, float volumeMultiplier = 1.0f, float fadeTime = -1f, VOLUME_OPTION volumeOption = VOLUME_OPTION.OVERRIDE_BY_SETTINGS)
    {
        int amount = sfxsLoops.Keys.Count;
        AudioSource source = null;
        float volume = CalculateVolumeBySettings(volumeMultiplier, AudioType.Sound, volumeOption);

        if (sfxsLoops.ContainsKey(id))
        {
            source = sfxsLoops[id];

            if (source.isPlaying)
            {
                if (Mathf.Abs(source.volume - volume) > Mathf.Epsilon)
                {
                    if (fadeTime > 0)
                    {
                        IEnumerator coroutine = FadeAudioSource(source, source.volume, volume, fadeTime);
                        StartCoroutine(coroutine);
                        if (sfxsCoroutines.ContainsKey(source))
                        {
                            StopCoroutine(sfxsCoroutines[source]);
                            sfxsCoroutines[source] = coroutine;
                        }
                        else
                            sfxsCoroutines.Add(source, coroutine);
                    }
                    else
                    {
                        // A fade still running (e.g. the fade-out of a stop) would override this volume.
                        if (sfxsCoroutines.ContainsKey(source))
                            StopCoroutine(sfxsCoroutines[source]);
                        source.volume = volume;
                    }
                }

                return amount;
            }
        }

        else
        {
            // The removal inside the loop is followed by break, so enumeration does not continue
            // over the modified dictionary.
            foreach (var key in sfxsLoops.Keys)
                if (!sfxsLoops[key].isPlaying)
                {
                    source = sfxsLoops[key];
                    sfxsLoops.Remove(key);
                    break;
                }

            if (source == null)
            {
                source = GenerateAudioSource("Looping SFX #" + sfxsLoops.Keys.Count, false);
                source.loop = true;
                amount++;
            }

            sfxsLoops.Add(id, source);
        }

        source.volume = volume;
        source.clip = clip;
        source.Play();

        if (fadeTime > 0)
        {
            // Fresh starts fade in from silence to the computed volume over fadeTime.
            IEnumerator coroutine = FadeAudioSource(source, 0, source.volume, fadeTime);
            if (sfxsCoroutines.ContainsKey(source))
            {
                StopCoroutine(sfxsCoroutines[source]);
                sfxsCoroutines[source] = coroutine;
            }
            else
                sfxsCoroutines.Add(source, coroutine);
            StartCoroutine(coroutine);
        }

        return amount;
    }

    /// <summary>
    /// With a fade, the stop happens in the fade's callback and the new coroutine replaces any
    /// tracked one; without it, the source stops at once and any earlier fade is stopped.
    /// </summary>
    void _StopLoopingSFX(string id, float fadeTime = -1f)
    {
        if (!sfxsLoops.ContainsKey(id))
            return;

        AudioSource aS = sfxsLoops[id];
        IEnumerator coroutine = null;

        if (fadeTime > 0f)
        {
            coroutine = FadeAudioSource(aS, aS.volume, 0f, fadeTime, () => aS.Stop());
            StartCoroutine(coroutine);
        }
        else
            aS.Stop();

        if (sfxsCoroutines.ContainsKey(aS)) {
            IEnumerator sfxCoroutine = sfxsCoroutines[aS];
            if (sfxCoroutine != null) StopCoroutine(sfxCoroutine);
            if (coroutine != null)
            {
                sfxsCoroutines[aS] = coroutine;
                return;
            }
        } else if(coroutine != null)
            sfxsCoroutines.Add(aS, coroutine);
    }

    void _StopCachedSFXs(float fadeTime = -1f, bool includeOneShotSFXs = true, bool includeSFXsLoops = true)
    {
        // Every tracked SFX fade is stopped, even for groups not selected, before the new
        // fade-outs are recorded.
        foreach (IEnumerator sfxCoroutine in sfxsCoroutines.Values)
            if (sfxCoroutine != null) StopCoroutine(sfxCoroutine);
        sfxsCoroutines.Clear();

        if(fadeTime <= 0f) {
            if (includeOneShotSFXs)
                foreach(AudioSource aS in sfxs1shots)
                    aS.Stop();

            if(includeSFXsLoops)
                foreach (AudioSource aS in sfxsLoops.Values)
                    aS.Stop();
        }
        else
        {
            if (includeOneShotSFXs)
                foreach (AudioSource aS in sfxs1shots)
                    if (aS.isPlaying) {
                        IEnumerator coroutine = FadeAudioSource(aS, aS.volume, 0f, fadeTime, () => { aS.Stop(); });
                        sfxsCoroutines.Add(aS, coroutine);
                        StartCoroutine(coroutine);
                    }

            if (includeSFXsLoops)
                foreach (AudioSource aS in sfxsLoops.Values)
                    if (aS.isPlaying)
                    {
                        IEnumerator coroutine = FadeAudioSource(aS, aS.volume, 0f, fadeTime, () => { aS.Stop(); });
                        sfxsCoroutines.Add(aS, coroutine);
                        StartCoroutine(coroutine);
                    }
        }
    }
    #endregion

    #region Generic Audio Methods
    /// <summary>
    /// Linear fade whose step is frame time divided by fadeTime, so a 1 s fade at 60 fps moves t by
    /// about 0.0167 a frame; the volume is then set exactly to finalVolume before the callback
    /// runs.
    /// </summary>
    IEnumerator FadeAudioSource(AudioSource source, float initVolume, float finalVolume, float fadeTime, System.Action callback = null)
    {
        for (float t = 0.0f; t <= 1.0f; t += Time.deltaTime / fadeTime)
        {
            source.volume = Mathf.Lerp(initVolume, finalVolume, t);
            yield return null;
        }

        source.volume = finalVolume;

        if (callback != null)
            callback();
    }

    /// <summary>
    /// Creates the first main BGM source, a second pool source for cross-fades and the voice
    /// source; skipped once initialized is set, including when set in the inspector.
    /// </summary>
    private void Init()
    {
        if (initialized)
            return;

        mainBGM = GenerateAudioSource("BGM 0", true);
        bgmsSources.Add(mainBGM);
        bgmsSources.Add(GenerateAudioSource("BGM 1", true));
        voice = GenerateAudioSource("Voice SFX", false);
        initialized = true;
    }

    AudioSource GetFirstAvailableBGMSource()
    {
        foreach (AudioSource aS in bgmsSources)
            if (!aS.isPlaying && aS != nextBGMas && !bgmFadeOutCoroutines.ContainsKey(aS))
                return aS;

        AudioSource newAS = GenerateAudioSource("BGM " + bgmsSources.Count, true);
        bgmsSources.Add(newAS);
        return newAS;
    }

    /// <summary>
    /// Each source lives on its own child object of the manager, so it persists with it across
    /// scene loads; playOnAwake is off so it stays silent until a method plays it.
    /// </summary>
    AudioSource GenerateAudioSource(string id, bool loop = false)
    {
        GameObject go =  new GameObject(id);
        go.transform.SetParent(transform);
        AudioSource source = go.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.Stop();
        source.loop = loop;
        return source;
    }
    #endregion
}
