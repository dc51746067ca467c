/*
 * Turns note names into frequencies and pitch ratios for dialogue sounds. ToHz rebuilds its table
 * on every call and uppercases the name before the lookup, so "a2" and "A2" match. Table values
 * are rounded to whole hertz and run from C0 to A#5.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NotesUtils {
	public static float ToHz(string Value) {
		Dictionary<string, float> Notes =
							  new Dictionary<string, float> {{"C0",  16.00f},
									 {"C#0", 17.00f},{"D0",  18.00f},
									 {"D#0", 19.00f},{"E0",  21.00f},
									 {"F0",  22.00f},{"F#0", 23.00f},
									 {"G0",  25.00f},{"G#0", 26.00f},
									 {"A0",  28.00f},{"A#0", 29.00f},
									 {"B0",  31.00f},

									 {"C1",  33.00f},{"C#1", 35.00f},
									 {"D1",  37.00f},{"D#1", 39.00f},
									 {"E1",  41.00f},{"F1",  44.00f},
									 {"F#1", 46.00f},{"G1",  49.00f},
									 {"G#1", 52.00f},{"A1",  55.00f},
									 {"A#1", 58.00f},{"B1",  62.00f},

									 {"C2",  65.00f},{"C#2", 69.00f},
									 {"D2",  73.00f},{"D#2", 78.00f},
									 {"E2",  82.00f},{"F2",  87.00f},
									 {"F#2", 93.00f},{"G2",  98.00f},
									 {"G#2", 104.0f},{"A2",  110.0f},
									 {"A#2", 117.0f},{"B2",  123.0f},

									 {"C3",  131.0f},{"C#3", 139.0f},
									 {"D3",  147.0f},{"D#3", 156.0f},
									 {"E3",  165.0f},{"F3",  175.0f},
									 {"F#3", 185.0f},{"G3",  196.0f},
									 {"G#3", 208.0f},{"A3",  220.0f},
									 {"A#3", 233.0f},{"B3",  247.0f},

									 {"C4",  262.0f},{"C#4", 277.0f},
									 {"D4",  294.0f},{"D#4", 311.0f},
									 {"E4",  330.0f},{"F4",  349.0f},
									 {"F#4", 370.0f},{"G4",  392.0f},
									 {"G#4", 415.0f},{"A4",  440.0f},
									 {"A#4", 466.0f},{"B4",  494.0f},

									 {"C5",  523.0f},{"C#5", 554.0f},
									 {"D5",  587.0f},{"D#5", 622.0f},
									 {"E5",  659.0f},{"F5",  698.0f},
									 {"F#5", 740.0f},{"G5",  784.0f},
									 {"G#5", 831.0f},{"A5",  880.0f},
									 {"A#5", 932.0f}};

		// Return 110 if value not contained in the dictionary
		if (Notes.ContainsKey(Value.ToUpper())) {
			return Notes[Value.ToUpper()];
		} else {
			// 110 is also the A2 entry, so an unknown name sounds exactly like A2. Any name above
			// A#5, such as "B5", falls back in the same way.
			return 110f;
		}
	}

	/// <summary>
	/// The ratio scales the clip's recorded pitch. NoteToPitch("A3", "A2") is 220 / 110 = 2, one
	/// octave up, and ("A1", "A2") is 55 / 110 = 0.5. An unknown base note also counts as 110.
	/// </summary>
	internal static float NoteToPitch(string note, string baseClipNote) {
		return ToHz(note) / ToHz(baseClipNote);
	}
}
