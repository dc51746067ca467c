/*
 * Holds shared audio clips, found lazily on the GameController-tagged object and cached after the
 * first lookup; Play fires a clip once on the caller's AudioSource.
 */
using UnityEngine;

public class SoundAtlas : MonoBehaviour {

  private static SoundAtlas _instance;

  public AudioClip CrabRecoil;
  public AudioClip CrabShoot;

  public static SoundAtlas instance() {
    if (_instance == null) {
      _instance = GameObject.FindWithTag("GameController").GetComponent<SoundAtlas>();
    }
    return _instance;
  }

  internal void Play(AudioClip clip, AudioSource mAudioSource) {
    mAudioSource.PlayOneShot(clip);
  }
}
