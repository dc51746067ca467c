/*
 * Scales an AudioSource on the same object by audio settings and keeps it updated. At Start it
 * records the source's volume, multiplies it by the settings-derived factor and registers with
 * AudioManager, which calls UpdateFromAudioSettings when settings are applied; OnDestroy
 * unregisters it.
 */
using UnityEngine;

public class AudioSourceCorrector : MonoBehaviour, AudioSettingsUpdater
{
    [Range(0.0f, 1.0f)]
    [SerializeField]
    float maxVolume = 1.0f;
    public AudioType type = AudioType.Sound;
    [Tooltip("MULTIPLY BY SETTINGS: multiply the maxVolume of this component by the audio settings.\n"
        + "OVERRIDE BY SETTINGS: override the maxVolume of this component with the audio settings.\n"
        + "USE AS IS: just use the maxVolume of this component.")]
    public AudioManager.VOLUME_OPTION volumeOption = AudioManager.VOLUME_OPTION.MULTIPLY_BY_SETTINGS;
    private AudioSource source;

    /// <summary>
    /// Base volume captured once, so each update rescales from it instead of compounding.
    /// </summary>
    float originalVolume = 1f;

    void Start()
    {
        source = GetComponent<AudioSource>();
        originalVolume = source.volume;
        source.volume = originalVolume * MaxVolume();
        AudioManager.RegisterAudioSettingsUpdater(this);
    }

    private void OnDestroy()
    {
        AudioManager.UnregisterAudioSettingsUpdater(this);
    }

    public void UpdateFromAudioSettings()
    {
        source.volume = originalVolume * MaxVolume();
    }

    public float MaxVolume()
    {
        return AudioManager.CalculateVolumeBySettings(maxVolume, type, volumeOption);
    }
}
