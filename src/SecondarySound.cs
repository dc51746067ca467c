/*
 * Serializable pairing of an audio clip with a note and letter string.
 */
using UnityEngine;
using UnityToolbag;

[System.Serializable]
public class SecondarySound
{
    public AudioClip clip;
    public string clipNote = "";
    [Rename("Apply On Letter")]
    public string letter;
}
