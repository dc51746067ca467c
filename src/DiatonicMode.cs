using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Dialogue Sound/DiatonicMode")]
public class DiatonicMode : ScriptableObject {
	[Header("Intonation")]
	public int firstNote = 1;
	public string noteProgressionString;
	/// <summary>
	/// Pairs hold progression indices for the penultimate and last vowel, giving each sentence type
	/// its closing contour.
	/// </summary>
	public Pair<int> endingForQuestion = new Pair<int>(4, 5);
	public Pair<int> endingForExclamation = new Pair<int>(7, 8);
	public Pair<int> endingForPeriod = new Pair<int>(3, 2);

	/// <summary>
	/// Split on single spaces; double spaces would yield empty entries that play nothing.
	/// </summary>
	string[] noteProgression => noteProgressionString.Split(' ');

	public string GetNoteFromLetterAt(string fullText, int fullTextIndex) {
		string note = "";
		fullText = fullText.RemoveDiacritics();
		var sentenceAndIndex = TextUtils.GetSentenceForCharacterAt(fullText, fullTextIndex);
		var sentence = sentenceAndIndex.first;
		var index = sentenceAndIndex.second;

		if (TextUtils.IsFirstVowel(sentence, index)) {
			note = noteProgression[firstNote];
		}

		// Last-vowel checks run after the first-vowel one, so in a one-vowel sentence the ending
		// note wins.
		var lastTwoNotes = GetLastTwoNotes(sentence.Last());
		if (TextUtils.IsPenultimateVowel(sentence, index)) {
			note = noteProgression[lastTwoNotes.first];
		}

		if (TextUtils.IsLastVowel(sentence, index)) {
			note = noteProgression[lastTwoNotes.second];
		}

		if (Utils.IsEmpty(note)) {
			note = GetBasicNoteFromChar(sentence[index]);
		}

		return note;
	}

	public string GetBasicNoteFromChar(char v) {
		int vowelIndex = TextUtils.Vowels.IndexOf(char.ToLower(v));
		if (vowelIndex < 0) {
			return null;
		}

		// Each vowel maps to its own slice of the progression, picked at random; Random.Range with
		// ints excludes maxIndex.
		int minIndex = GetMinLimit(vowelIndex, noteProgression.Length);
		int maxIndex = GetMaxLimit(vowelIndex, noteProgression.Length);
		int selectedIndex = Random.Range(minIndex, maxIndex);
		return noteProgression[selectedIndex];
	}

	private int GetMinLimit(int index, int count) {
		if (index == 0) {
			return 0;
		} else {
			// The lower bound is the previous vowel's upper bound, so neighbouring slices touch
			// without a gap; on a scale shorter than the vowels it stays below this vowel's upper
			// bound, so the slice keeps a note (on 4 notes 'e' and 'i' share the top one).
			return Mathf.Min(GetMaxLimit(index - 1, count), GetMaxLimit(index, count) - 1);
		}
	}

	private int GetMaxLimit(int index, int count) {
		if (index == TextUtils.Vowels.Count - 1) {
			// The last vowel reaches the final note (the bound is exclusive); with 5 vowels and
			// 10 notes, index 3 ends at ceil(10/5*4)=8.
			return noteProgression.Length;
		}

		return Mathf.CeilToInt((float)count / (float)TextUtils.Vowels.Count * (index + 1));
	}

	private Pair<int> GetLastTwoNotes(char sentenceEnd) {
		switch (sentenceEnd) {
			case '.':
				return endingForPeriod;
			case '!':
				return endingForExclamation;
			case '?':
				return endingForQuestion;
			default:
				return endingForPeriod;
		}
	}
}
