/*
 * Extends the dialogue sound asset so that chosen letters play their own clip instead of a scale
 * note, and so that only some notes are voiced. PlayForLetter lowercases the letter and looks it
 * up in secondaryClips; a match plays that clip, and any other letter goes through the base scale
 * logic. Both paths end in the overridden PlayNote, which plays only a non-empty note that passes
 * the shared counter. SetupForStartLine must run before each line so that its first note plays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Dialogue Sound/Data (Advanced)")]
public class AdvancedDialogueSoundData : DialogueSoundData {

	public List<SecondarySound> secondaryClips;

	public int vowelFrequency = 1;
	private int counter;

	internal override void SetupForStartLine() {
		base.SetupForStartLine();

		counter = vowelFrequency;
	}

	public override void PlayForLetter(AudioSource audioSource, string text, int index) {
		var currentChar = CharAt(text, index);
		var secondary = GetSecondaryReplacement(currentChar);

		if (secondary != null) {
			// CharAt gives "" before the start of the text, so the first character always plays,
			// while a run such as "ss" plays only once.
			if (!CharAt(text, index - 1).Equals(currentChar)) {
				PlayNote(audioSource, secondary.clipNote, secondary.clip);
			}
		} else {
			base.PlayForLetter(audioSource, text, index);
		}
	}

	protected override void PlayNote(AudioSource audioSource, string note, AudioClip clip) {
		if (!Utils.IsEmpty(note) && frequencyCheck()) {
			base.PlayNote(audioSource, note, clip);
		}
	}

	/// <summary>
	/// Called only for non-empty notes, because the &amp;&amp; stops it otherwise. With
	/// vowelFrequency 3, the counter starts at 3 and goes 4 (play, reset to 0), then 1, 2, 3
	/// (play), so every third note is heard.
	/// </summary>
	private bool frequencyCheck() {
		counter++;
		if (counter >= vowelFrequency) {
			counter = 0;
			return true;
		}

		return false;
	}

	public string CharAt(string text, int i) {
		if (i < text.Length && i >= 0) {
			return text[i].ToString().ToLower();
		}

		return "";
	}

	public SecondarySound GetSecondaryReplacement(string letter) {
		foreach (var second in secondaryClips) {
			if (letter.Equals(second.letter.ToLower())) {
				return second;
			}
		}

		return null;
	}
}
