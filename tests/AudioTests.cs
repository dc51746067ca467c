/*
 * Builds short silent clips and music data in code, runs scenes through EngineLoop, and checks the
 * audio sources by finding whichever one is playing a given clip. Volumes are checked against the
 * settings: music follows the music setting, while looping and one-shot sounds follow the sound
 * setting scaled by their own maximum. Timing checks trace crossfades, queued tracks and loop
 * passes from the clip lengths in seconds. Changing a clip length or a Run duration therefore
 * shifts the windows those checks allow. Trigger areas sit on the x axis, far enough apart that
 * the player is never in two at once.
 */
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

/// <summary>Music plays, crossfades and queues; one-shot and looping sounds play and stop; volumes follow the settings.</summary>
public class AudioTests : GameTest
{
    /// <summary>
    /// At 1000 samples per second, seconds × 1000 samples gives a clip of that many seconds; for
    /// example, 1.5 s gives 1500 mono samples. The cast drops any fraction of a sample.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

    static BackgroundMusicData Bgm(string name, float seconds)
    {
        var data = ScriptableObject.CreateInstance<BackgroundMusicData>();
        data.name = name;
        // The clip goes into the private _clip field by name, and the tests later read it back
        // through clip.
        Scenes.Set(data, "_clip", Clip(name, seconds));
        return data;
    }

    /// <summary>The manager's source that is sounding the clip, if any.</summary>
    static AudioSource Playing(AudioClip clip) =>
        Object.FindObjectsOfType<AudioSource>().FirstOrDefault(s => s.clip == clip && s.isPlaying);

    /// <summary>A 2x2 trigger area on the x axis.</summary>
    static T Area<T>(float x) where T : Component
    {
        var go = new GameObject(typeof(T).Name, typeof(BoxCollider2D));
        go.transform.position = new Vector2(x, 0);
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        // A 2x2 box at x = 5 spans 4 to 6, so the player at the origin is outside every area used
        // here.
        go.GetComponent<BoxCollider2D>().size = new Vector2(2, 2);
        return go.AddComponent<T>();
    }

    [Fact]
    public void SceneMusicStartsAtTheSettingsVolumeAndAMusicAreaCrossfadesToItsTrack()
    {
        Prefs.setVolume(AudioType.Music, 0.5f);
        var beach = Bgm("beach", 60);
        var cave = Bgm("cave", 60);
        var data = Scenes.Data("Beach");
        data.areaBGMData = beach;
        BackgroundMusicArea area = null;
        EngineLoop.BuildScene(() =>
        {
            Scenes.BuildGameScene(data, Vector2.zero);
            area = Area<BackgroundMusicArea>(5);
            area.BGMData = cave;
            area.fadeTime = 1f;
            area.onExitOption = BackgroundMusicArea.OnExitBehaviour.PLAY_PREVIOUS_BGM;
        });
        EngineLoop.Run(0.5f);
        // The precision of 3 compares to three decimal places. The scene's own music plays at the
        // music setting, 0.5.
        Assert.Equal(0.5f, Playing(beach.clip).volume, 3);

        var player = Globals.Player.transform;
        player.position = new Vector2(5, 0);
        // At 0.6 s into the 1 s crossfade, a linear fade would give the new track 0.6 × 0.5 = 0.3
        // and the old one 0.2. The ranges allow for step timing.
        EngineLoop.Run(0.6f);
        Assert.InRange(Playing(cave.clip).volume, 0.1f, 0.4f);
        Assert.InRange(Playing(beach.clip).volume, 0.1f, 0.4f);
        EngineLoop.Run(0.6f);
        Assert.Equal(0.5f, Playing(cave.clip).volume, 3);
        // Once the fade completes, the old track is stopped rather than merely silent, since
        // Playing finds no source for it.
        Assert.Null(Playing(beach.clip));

        player.position = Vector2.zero;
        // Leaving with PLAY_PREVIOUS_BGM brings back the scene's music, and 1.5 s leaves room
        // after the 1 s fade.
        EngineLoop.Run(1.5f);
        Assert.Null(Playing(cave.clip));
        Assert.Equal(0.5f, Playing(beach.clip).volume, 3);
    }

    [Fact]
    public void QueuedTracksFollowEachOtherAndTheLastOneLoops()
    {
        var tracks = new[] { Bgm("a", 2), Bgm("b", 3), Bgm("c", 1) };
        EngineLoop.BuildScene(() =>
        {
            Scenes.BuildGameScene(Scenes.Data("Cave"), Vector2.zero);
            new GameObject("BGM Queue Test").AddComponent<TestBGMQueue>().bgmsToQueue = tracks;
            var area = Area<BackgroundMusicArea>(5);
            area.BGMData = tracks[0];
            area.fadeTime = 1f;
        });
        // Pressing P is what gets the first 2 s track playing after one step.
        Input.Press(KeyCode.P);
        EngineLoop.Step();
        Assert.NotNull(Playing(tracks[0].clip));

        // Just after the first track's end: the second has taken over, the first has ended.
        EngineLoop.Run(2.05f);
        Assert.Null(Playing(tracks[0].clip));
        // A time of 0.01 to 0.1 s on the second track means it began shortly after the first ended
        // at 2 s.
        Assert.InRange(Playing(tracks[1].clip).time, 0.01f, 0.1f);

        // By 8.05 s the 3 s second track, which ran from 2 s to 5 s, is over. The 1 s last track
        // is still sounding because the last track loops.
        EngineLoop.Run(6f);
        Assert.Null(Playing(tracks[1].clip));
        Assert.NotNull(Playing(tracks[2].clip));

        // The queue has moved on from the first track, so an area with it plays it again.
        Globals.Player.transform.position = new Vector2(5, 0);
        // The area's 1 s fade is over within 1.5 s, and by then the looping last track has
        // stopped.
        EngineLoop.Run(1.5f);
        Assert.Null(Playing(tracks[2].clip));
        Assert.NotNull(Playing(tracks[0].clip));
    }

    [Fact]
    public void AQueuedTrackWaitsForTheLoopingTrackToEndItsPass()
    {
        var looping = Bgm("looping", 1.5f);
        var next = Bgm("next", 2);
        AudioManager.PlayBGM(looping, 0f, 1f);
        // 0.1 s into its second pass, 1.4 s are left of it.
        EngineLoop.Run(1.6f);
        AudioManager.EnqueueBGM(next);
        // At 2.9 s the second pass, which runs from 1.5 s to 3 s, has 0.1 s left, so the looping
        // track is still playing.
        EngineLoop.Run(1.3f);
        Assert.NotNull(Playing(looping.clip));
        // At 3.1 s the pass ended 0.1 s ago and the queued track started then, hence its time of
        // 0.05 to 0.15 s.
        EngineLoop.Run(0.2f);
        Assert.Null(Playing(looping.clip));
        Assert.InRange(Playing(next.clip).time, 0.05f, 0.15f);
    }

    [Fact]
    public void AManagerLookedUpBeforeItsAwakeStillSetsUpItsMusic()
    {
        var music = Bgm("music", 10);
        EngineLoop.BuildScene(() =>
        {
            new GameObject("Audio Manager").AddComponent<AudioManager>();
            // Another script's Awake, run before the manager's, plays a sound.
            AudioManager.PlaySFX(Clip("click", 0.2f));
        });
        // The music must still play even though PlaySFX reached the manager before its own setup
        // ran.
        AudioManager.PlayBGM(music, 0f, 1f);
        Assert.NotNull(Playing(music.clip));
    }

    [Fact]
    public void AnInstantTrackChangeDuringACrossfadeKeepsItsVolume()
    {
        var first = Bgm("first", 60);
        var second = Bgm("second", 60);
        var third = Bgm("third", 60);
        AudioManager.PlayBGM(first, 0f, 1f);
        EngineLoop.Run(0.5f);
        // A 1 s crossfade to the second track starts at 0.5 s. At 0.3 s into it, the third track
        // replaces it with no fade.
        AudioManager.PlayBGM(second, 1f, 1f);
        EngineLoop.Run(0.3f);
        AudioManager.PlayBGM(third, 0f, 1f);
        EngineLoop.Run(0.3f);
        // With no fade, the third track must end at the full BGM multiplier, not at a volume left
        // part-way through the interrupted crossfade.
        Assert.Equal(AudioManager.BGMvolumeMultiplier, Playing(third.clip).volume, 3);
    }

    static SFXSupportData Sfx(string id)
    {
        var data = ScriptableObject.CreateInstance<LoopingSFXData>();
        Scenes.Set(data, "_id", id);
        Scenes.Set(data, "_clip", Clip(id, 2));
        Scenes.Set(data, "_maxVolume", 0.8f);
        // The id, the 2 s clip and the 0.8 maximum go into private fields by name. The data is
        // then returned inside an SFXSupportData, the type of the areas' sfxSetup field.
        return new SFXSupportData { SFXData = data };
    }

    [Fact]
    public void LoopingSoundAreasStartFadeAndStopTheirSoundsById()
    {
        Prefs.setVolume(AudioType.Sound, 0.5f);
        LoopingSFXArea waves = null, wind = null;
        EngineLoop.BuildScene(() =>
        {
            Scenes.BuildGameScene(Scenes.Data("Beach"), Vector2.zero);
            waves = Area<LoopingSFXArea>(5);
            waves.sfxSetup = Sfx("waves");
            waves.onExitOption = LoopingSFXArea.OnExitBehaviour.STOP_THIS_LOOPING_SFX;
            waves.fadeOutFadeTime = 1f;
            wind = Area<LoopingSFXArea>(10);
            wind.sfxSetup = Sfx("wind");
            // The wind area lists the waves data as a sound it stops.
            wind.specificLoopingSFXtoStop.Add(waves.sfxSetup.SFXData);
        });
        var player = Globals.Player.transform;
        var wavesClip = waves.sfxSetup.SFXData.clip;
        player.position = new Vector2(5, 0);
        EngineLoop.Run(3f);
        // Looping volume is the sound's maximum times the sound setting: 0.8 × 0.5 = 0.4.
        Assert.Equal(0.4f, Playing(wavesClip).volume, 3);

        // Leaving starts the fade-out; coming back before it ends, with no fade-in, keeps the loop.
        player.position = Vector2.zero;
        EngineLoop.Run(0.5f);
        // Halfway through the 1 s fade-out, a linear fade would be at 0.2, and the range of 0.1 to
        // 0.3 allows for step timing.
        Assert.InRange(Playing(wavesClip).volume, 0.1f, 0.3f);
        player.position = new Vector2(5, 0);
        EngineLoop.Run(2f);
        Assert.Equal(0.4f, Playing(wavesClip).volume, 3);

        // The wind area stops the waves at once and takes over their idle source.
        player.position = new Vector2(10, 0);
        // Jumping from x = 5 to x = 10 leaves the waves area and enters the wind area in the same
        // step.
        EngineLoop.Step();
        Assert.Null(Playing(wavesClip));
        // Looping sources are named Looping SFX #n, so #0 shows the wind reused the first looping
        // source, the one the waves had been using.
        Assert.Equal("Looping SFX #0", Playing(wind.sfxSetup.SFXData.clip).name);
    }

    [Fact]
    public void OneShotsReuseIdlePooledSourcesAndCorrectedSourcesFollowTheSettings()
    {
        Prefs.setVolume(AudioType.Sound, 0.5f);
        var torch = new GameObject("Torch", typeof(AudioSource)).GetComponent<AudioSource>();
        torch.volume = 0.8f;
        Scenes.Set(torch.gameObject.AddComponent<AudioSourceCorrector>(), "maxVolume", 0.5f);
        EngineLoop.Step();
        // The corrected volume is the source's own volume times maxVolume times the sound setting:
        // 0.8 × 0.5 × 0.5 = 0.2.
        Assert.Equal(0.2f, torch.volume, 3);

        // PlaySFX returns the index of the pooled source it used: the 1 s door takes 0 and the 0.2
        // s click takes 1.
        Assert.Equal(0, AudioManager.PlaySFX(Clip("door", 1f)));
        Assert.Equal(1, AudioManager.PlaySFX(Clip("click", 0.2f)));
        EngineLoop.Run(0.5f);
        // At 0.5 s the click has ended, so source 1 is idle and reused. The door still holds 0, so
        // the next click opens source 2.
        Assert.Equal(1, AudioManager.PlaySFX(Clip("click", 0.2f)));
        Assert.Equal(2, AudioManager.PlaySFX(Clip("click", 0.2f)));
        EngineLoop.Run(0.6f);
        // At 1.1 s the door has ended too, and source 0 is chosen even though 1 and 2 are also
        // idle.
        Assert.Equal(0, AudioManager.PlaySFX(Clip("click", 0.2f)));
        // A one-shot plays at the sound setting, 0.5 here.
        Assert.Equal(0.5f, GameObject.Find("SFX #0").GetComponent<AudioSource>().volume, 3);

        // The options' volume bar sets the setting and then refreshes every registered source.
        PersistentManager.instance.sfxVolume = 1f;
        AudioManager.ApplyAudioSettigsToAudioSettingsUpdater();
        // With the setting at 1, the torch becomes 0.8 × 0.5 × 1 = 0.4. This shows the corrector
        // works from the source's original 0.8, not from the corrected 0.2.
        Assert.Equal(0.4f, torch.volume, 3);
    }
}
