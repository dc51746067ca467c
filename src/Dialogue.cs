/*
 * Parses script text into a list of dialogue lines, each holding its actors and an ordered list of
 * text and non-text actions, and hands them out one at a time. The constructors split the text
 * into rows, and Generate groups them so that a row naming actors starts a new line while other
 * rows extend the previous one. A cursor starting at -1 is advanced by NextLine and rewound by
 * Reset. Trigger fetches a stored dialogue, attaches a finishing event and starts it on a trigger.
 * ReplaceVariables swaps <<name>> markers for stored values until nothing changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class Dialogue
{
    public string name;
    public List<Line> Lines = new List<Line>();
    public List<string> Actors = new List<string>();
    public UnityEvent EventWhenFinished;

    public bool IsEventDecidingDialogueMode = true;
    /// <summary>
    /// Index of the line last returned by NextLine; -1 means none has been handed out yet.
    /// </summary>
    private int currentLineIndex;

    public Dialogue(string text) {
        currentLineIndex = -1;
        // Empty entries are kept so blank rows still reach Generate, and "\r\n" is listed first so
        // a Windows line break counts as a single separator.
        string[] rows = text.Split(new string[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.None);
        Generate(rows, 0, rows.Length - 1);
    }


    internal static void Trigger(string id, DialogueTrigger trigger, UnityEvent afterDialogue, bool IsEventDecidingDialogueMode = true)
    {
        Dialogue dialogue = Globals.DialogueEncyclopedia.GetDialogue(id);
        dialogue.EventWhenFinished = afterDialogue;
        // When the event has no listeners, the mode flag is forced to false whatever the caller
        // passed.
        if(Utils.EventIsEmpty(afterDialogue))
        {
            dialogue.IsEventDecidingDialogueMode = false;
        }
        else
        {
            dialogue.IsEventDecidingDialogueMode = IsEventDecidingDialogueMode;
        }


        // The trigger receives the dialogue before its flags are reset and it is fired.
        trigger.SetDialogue(dialogue, true);
        Globals.Player.SetCutsceneMode(false);
        trigger.ResetFlags();
        trigger.TriggerDialogue();
    }

    public Dialogue(string name, string[] lines, int dialogueStart, int dialogueEnd) {
        currentLineIndex = -1;
        this.name = name;
        Generate(lines, dialogueStart, dialogueEnd);
    }

    /// <summary>
    /// Both start and last are inclusive. Lines is not cleared, so calling this again adds more
    /// lines. Example: rows "(A) Hi", "there", "(B) Yo" give two lines, with "there" appended to
    /// A's line. Rows without actors that come before any line exists are dropped.
    /// </summary>
    public void Generate(string[] text, int start, int last){
        for(int i = start; i <= last; i++)
        {
            Line line = new Line(text[i]);
            // If the line has an actor or the first line is empty create a new line in the dialogue, otherwise append
            if (line.Actors.Count > 0 || (i == start && text[i].Trim().Length > 0)){
                Lines.Add(line);
            }
            else if (Lines.Count > 0)
            {
                Lines[Lines.Count-1].Append(line, true);
            }
        }
        // Actors are rebuilt only once all rows are grouped, so each name appears once, in order
        // of first use.
        UpdateActors();
    }

    public void UpdateActors(){
        Actors = new List<string>();
        foreach (Line l in Lines) { 
            foreach(string a in l.Actors)
            {
                if (!Actors.Contains(a))
                {
                    Actors.Add(a);
                }
            }
        }
    }

    /// <summary>
    /// The loop only tests for emptiness: it returns the first line's text right away.
    /// </summary>
    public string Preview(){
        foreach(Line l in Lines)
        {
            return l.GetPlainText();
        }
        return "Empty Dialogue";
    }

    internal bool isThereNextLine()
    {
        return (currentLineIndex + 1 < Lines.Count);
    }

    internal void Reset()
    {
        currentLineIndex = -1;
    }

    internal Line NextLine()
    {
        currentLineIndex++;
        if (currentLineIndex < Lines.Count)
        {
            return Lines[currentLineIndex];
        }
        // Past the end this returns null, and the index keeps growing on later calls.
        return null;
    }

    /// <summary>
    /// Each pass replaces one marker, and the recursion stops when a pass changes nothing. Example:
    /// "Hi &lt;&lt;who&gt;&gt;" with who = "Ann" becomes "Hi Ann", and the next pass returns it
    /// unchanged.
    /// </summary>
    public static string ReplaceVariables(string text)
    {
        string result = ReplaceFirstVariable(text);
        if (result.Equals(text))
        {
            return text; //EXIT FROM RECURSION
        }
        return ReplaceVariables(result);
    }

    private static string ReplaceFirstVariable(string text) { 
        string prefix = "<<";
        string suffix = ">>";
        int s = text.IndexOf(prefix);
        // The closing marker is looked for after the opening one, so a stray ">>" before it is skipped.
        int e = s > -1 ? text.IndexOf(suffix, s + prefix.Length) : -1;
        int l = e - s - prefix.Length;
        if(s > -1 && e > -1)
        {
            string varName = text.Substring(s + prefix.Length, l);
            string value = Globals.Variables.GetString(varName, "");
            // Replace swaps every occurrence of this same marker, not just the first. A "<<" with
            // no later ">>" leaves the text as it is.
            return text.Replace(prefix + varName + suffix, value);
        }
        return text;
    }



    [System.Serializable]
    public class Line
    {
        public List<string> Actors = new List<string>();
        public List<DialogueAction> Actions = new List<DialogueAction>();

        public Line(string plainLine)
        {
            plainLine = plainLine.Trim().Trim('\t');
            plainLine = DialogueMacros.ReplaceMacros(plainLine);

            if (plainLine.StartsWith("("))
            {
                int s = plainLine.IndexOf(")");
                string actors = plainLine.Substring(1, s - 1);
                // "(A+B) text" yields actors A and B and leaves "text" as the remaining line.
                Actors.AddRange(actors.Split(new string[] { "+", "&", " " }, System.StringSplitOptions.None));
                plainLine = plainLine.Substring(s + 1).Trim();
            }

            // The translation runs before brackets are parsed, so it also touches bracketed action
            // text.
            if (IsWaterSpeech())
            {
                WaterSpeechTranslator translator = new WaterSpeechTranslator();
                plainLine = translator.Translate(plainLine);
                plainLine = translator.Colorize(plainLine);
            }

            // Example: "Hi [WAIT] there" becomes text "Hi ", the action "[WAIT]", then text "
            // there".
            while (plainLine.Contains("["))
            {
                int s = plainLine.IndexOf("[");
                string sub = plainLine.Substring(0, s);
                AddTextLine(sub);
                int e = plainLine.IndexOf("]");
                string action = plainLine.Substring(s, e - s + 1);
                Actions.Add(DialogueAction.NewNonLineAction(action));
                plainLine = plainLine.Substring(e + 1);
            }
            AddTextLine(plainLine);
        }

        private bool IsWaterSpeech()
        {
            foreach (string s in Actors)
            {
                if (s.ToUpper().Equals("N") || s.ToUpper().StartsWith("N_"))
                {
                    return true;
                }

            }
            return false;
        }

        private void AddTextLine(string plainLine)
        {
            if (plainLine.Trim().Length > 0)
            {
                // The second argument is true only for the first text action in the line, because
                // ContainsText checks the actions already added.
                Actions.Add(DialogueAction.NewLineAction(plainLine, !ContainsText()));
            }
        }

        public bool ContainsText(){
            return GetPlainText().Trim().Length > 0;
        }

        /// <summary>
        /// Only LINE actions contribute, and null actions are skipped.
        /// </summary>
        public string GetPlainText()
        {
            string s = "";
            if (Actions != null) { 
                foreach (DialogueAction a in Actions)
                {
                    if (a != null && a.type == "LINE")
                    {
                        s += a.text;
                    }
                }
            }
            return s;
        }

        public void Append(Line line, bool ignoreActors)
        {
            Actions.AddRange(line.Actions);
            if (!ignoreActors)
            {
                Actors.AddRange(line.Actors);
            }
        }

        /// <summary>
        /// A null action counts as an empty type.
        /// </summary>
        internal static bool IsAuto(List<DialogueAction> actions)
        {
            foreach(DialogueAction a in actions){
                string t = a?.type ?? "";
                if (t.Equals("AUTO") || t.Equals("SYNC")){
                    return true;
                }
            }
            return false;
        }
    }
}
