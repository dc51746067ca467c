/*
 * Read-only asset for one background track: an id, its clip, a volume cap held to 0–1 in the
 * inspector, and the other tracks listed for synchronized transitions.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/BGM Data")]
public class BackgroundMusicData : ScriptableObject {
	[SerializeField]
	private string _id;

	[SerializeField]
	private AudioClip _clip;

	[SerializeField]
	private List<BackgroundMusicData> _synchronizedTransitionsBGMs;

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
	public List<BackgroundMusicData> synchronizedTransitionsBGMs => _synchronizedTransitionsBGMs;
}
