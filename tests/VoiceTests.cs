/*
 * Tests that a dialogue voice plays one blip per letter at pitches taken from a note progression.
 * They also check that an advanced voice swaps its clip for chosen letters and sounds only some
 * vowels, that each vowel draws from its own pair of notes, and that water speech rewrites letters
 * while keeping tags.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The voice of a line: one blip per letter at the pitch of its note; water speech.</summary>
public class VoiceTests : GameTest
{
    /// <summary>
    /// Ten notes give the five vowels two consecutive notes each: u takes C3 and D3, o takes E3 and
    /// F3, and so on.
    /// </summary>
    const string Notes = "C3 D3 E3 F3 G3 A3 B3 C4 D4 E4";

    static DiatonicMode Mode()
    {
        var mode = ScriptableObject.CreateInstance<DiatonicMode>();
        mode.noteProgressionString = Notes;
        return mode;
    }

    static AudioClip Clip(string name) => AudioClip.Create(name, 441, 1, 44100, false);

    static float Pitch(string note) => NotesUtils.ToHz(note) / NotesUtils.ToHz("A2");

    [Fact]
    public void EachLetterOfALinePlaysItsBlipAtThePitchOfItsNote()
    {
        var voice = ScriptableObject.CreateInstance<DialogueSoundData>();
        voice.clip = Clip("blip");
        voice.mode = Mode();
        voice.forceFirstLetter = true;
        DialogueScene.Build("npc.txt", g => DialogueScene.Npc("Bob", new Vector2(0, -1), DialogueScene.When("BOB_HELLO")).soundData = voice);
        var source = Globals.TextBoxController.GetComponent<AudioSource>();
        var pitches = new List<float>();

        DialogueScene.Click();
        Assert.True(EngineLoop.RunUntil(() =>
        {
            // A pitch is recorded only when the one-shot count has grown since the last poll, so
            // each blip adds one entry.
            if (source.oneShotCount > pitches.Count) pitches.Add(source.pitch);
            return DialogueScene.Text == "Hi there.";
        }));
        // "Hi there.": H is forced at the clip's own note; i opens the sentence; the two e's
        // close it with the period's ending (progression notes 3 then 2).
        Assert.Equal(new[] { 1f, Pitch("D3"), Pitch("F3"), Pitch("E3") }, pitches);
    }

    [Fact]
    public void AdvancedVoicesReplaceLettersAndSkipNotesByFrequency()
    {
        var voice = ScriptableObject.CreateInstance<AdvancedDialogueSoundData>();
        voice.clip = Clip("blip");
        voice.mode = Mode();
        var pop = Clip("pop");
        voice.secondaryClips = new List<SecondarySound> { new SecondarySound { clip = pop, clipNote = "A3", letter = "O" } };
        voice.vowelFrequency = 2;
        // The source stands alone, so PlayForLetter is driven letter by letter without a dialogue
        // scene.
        var source = new GameObject("Voice").AddComponent<AudioSource>();
        var played = new List<(AudioClip, float)>();

        // This is called once before the first letter, as the start of a line would call it.
        voice.SetupForStartLine();
        const string text = "Boo, aaa.";
        for (int i = 0; i < text.Length; i++)
        {
            int before = source.oneShotCount;
            voice.PlayForLetter(source, text, i);
            // Letters that play nothing, such as spaces or skipped vowels, leave the count
            // unchanged and add no entry.
            if (source.oneShotCount > before) played.Add((source.lastPlayedClip, source.pitch));
        }
        // The first "o" plays the replacement once for the pair; of the three a's, only every
        // second note sounds: the penultimate vowel, on the period's ending note.
        Assert.Equal(new[] { (pop, Pitch("A3")), (voice.clip, Pitch("F3")) }, played);
    }

    [Fact]
    public void EachVowelPlaysItsOwnSliceOfTheProgression()
    {
        var mode = Mode();
        var notes = Notes.Split(' ');
        // Each vowel is sampled 200 times to collect every note it can yield, and each vowel is
        // expected to yield exactly two.
        var slices = "uoaei".Select(v => new HashSet<string>(Enumerable.Range(0, 200).Select(_ => mode.GetBasicNoteFromChar(v)))).ToList();
        for (int i = 0; i < 5; i++)
        {
            Assert.Equal(new[] { notes[2 * i], notes[2 * i + 1] }, slices[i].OrderBy(n => System.Array.IndexOf(notes, n)));
        }
        // Consonants have no basic note.
        Assert.Null(mode.GetBasicNoteFromChar('b'));
        // With only four notes, u, o, a and e take one note each and i repeats the last one.
        mode.noteProgressionString = "C3 E3 G3 C4"; Assert.Equal(new[] { "C3", "E3", "G3", "C4", "C4" }, "uoaei".Select(mode.GetBasicNoteFromChar));
    }

    [Fact]
    public void WaterSpeechIsSpelledInBubblesAndColouredPerWord()
    {
        var translator = new WaterSpeechTranslator();
        // Bracketed tags such as the wait pass through unchanged while the letters around them are
        // respelled.
        Assert.Equal("Bbºbo [WAIT 500]bºuº", translator.Translate("Hi [WAIT 500]te"));
        Assert.Equal("Lbbºuºlbºblbºbbºuº!", translator.Translate("Perché!"));
        // Colours alternate per word, and the text ends by switching back to white.
        Assert.Equal("[COLOR #1cd4d4]Ab [COLOR #009D9D]cd[COLOR white]", translator.Colorize("Ab cd"));
    }
}
