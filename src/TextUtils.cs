/*
 * Vowel and sentence helpers used to choose dialogue notes. The vowel list order, u o a e i, sets
 * which slice of the scale each vowel maps to.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

class TextUtils {
	internal static List<char> Vowels = new List<char>() { 'u', 'o', 'a', 'e', 'i' };

	internal static bool IsVowel(char v) {
		return Vowels.IndexOf(char.ToLower(v)) >= 0;
	}

	internal static Pair<string, int> GetSentenceForCharacterAt(string fullText, int fullTextIndex) {
		string result = "";
		int resultIndex = 0;
		int sentenceStart = 0;
		// The lookbehind splits after each '.', '?' or '!', keeping the mark at the end of its
		// sentence. For "Hi. Yo!", index 4 falls in " Yo!" at local index 1. An index outside the
		// text gives ("", 0).
		foreach (string sentence in Regex.Split(fullText, "(?<=[.?!])")) {
			if (fullTextIndex >= sentenceStart && fullTextIndex < sentenceStart + sentence.Length) {
				result = sentence;
				resultIndex = fullTextIndex - sentenceStart;
				break;
			}
			sentenceStart += sentence.Length;
		}
		return new Pair<string, int>(result, resultIndex);
	}

	internal static bool IsFirstVowel(string sentence, int index) {
		return GetVowelIndex(sentence, index) == 0;
	}
	
	internal static bool IsPenultimateVowel(string sentence, int index) {
		return GetReversedVowelIndex(sentence, index) == 1;
	}
	
	internal static bool IsLastVowel(string sentence, int index) {
		return GetReversedVowelIndex(sentence, index) == 0;
	}



	/// <summary>
	/// Gives -1 for a non-vowel, so the first, penultimate and last checks all fail. In "banana",
	/// index 1 is vowel 0 (first), and its reversed index is 2 because two more a's follow.
	/// </summary>
	internal static int GetVowelIndex(string sentence, int stringIndex) {
		if (!IsVowel(sentence[stringIndex])) {
			return -1;
		}
		return GetAllVowelsIn(sentence.Substring(0, stringIndex)).Length;
	}
	
	internal static int GetReversedVowelIndex(string sentence, int stringIndex) {
		if (!IsVowel(sentence[stringIndex])) {
			return -1;
		}
		return GetAllVowelsIn(sentence.Substring(stringIndex + 1)).Length;
	}

	internal static string GetAllVowelsIn(string str) {
		return new Regex("[^aeiou]", RegexOptions.IgnoreCase).Replace(str, "");
	}
}
