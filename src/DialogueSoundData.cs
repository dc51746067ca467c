/*
 * Base dialogue sound asset that asks its DiatonicMode for a note for each letter and plays the
 * clip pitched by that note's frequency over the frequency of clipNote.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Dialogue Sound/Data")]
public class DialogueSoundData : ScriptableObject {
	[Header("Main Sound")]
	public AudioClip clip;
	public DiatonicMode mode;
	public string clipNote = "A2";
	public string mapClipToNote = "";
	public bool forceFirstLetter;

	public virtual void PlayForLetter(AudioSource audioSource, string fullText, int fullTextIndex) {
		var note = mode.GetNoteFromLetterAt(fullText, fullTextIndex);
		// When the mode gives no note for the opening character, forceFirstLetter still voices it
		// at clipNote, which is pitch 1.
		if (string.IsNullOrEmpty(note) && forceFirstLetter && fullTextIndex == 0) {
			note = clipNote;
		}

		PlayNote(audioSource, note, clip);
	}

	internal virtual void SetupForStartLine() { }

	protected virtual void PlayNote(AudioSource audioSource, string note, AudioClip clip) {
		if (!Utils.IsEmpty(note)) {
			audioSource.pitch = NotesUtils.NoteToPitch(note, clipNote);
			audioSource.PlayOneShot(clip);
		}
	}
}
