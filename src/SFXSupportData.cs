/*
 * Serializable entry pairing a looping SFX asset with a volume multiplier, a fade time and an
 * AudioManager volume option.
 */
using System;
using UnityEngine;

[Serializable]
public class SFXSupportData
{
    public LoopingSFXData SFXData;
    public float volumeMultiplier = 1f;
    public float fadeTime;
    public AudioManager.VOLUME_OPTION volumeOption = AudioManager.VOLUME_OPTION.MULTIPLY_BY_SETTINGS;
}
