/*
 * Read-only asset for a looping sound effect: an id, its clip, and a volume cap held to 0–1 in the
 * inspector.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/SFX Data")]
public class LoopingSFXData : ScriptableObject
{
    [SerializeField]
    private string _id;

    [SerializeField]
    private AudioClip _clip;

    [Range(0f, 1f)]
    [SerializeField]
    private float _maxVolume = 1f;

    public string id
    {
        get { return _id; }
    }

    public AudioClip clip
    {
        get { return _clip; }
    }

    public float maxVolume
    {
        get { return _maxVolume; }
    }
}
