/*
 * Builds per-language dialogue tables from text assets and picks the next dialogue for the
 * player's current area. Init collects the AreaGizmo children of areaContainer, then
 * GenerateDialogues parses area rules (lines starting with ":") from the Italian asset into
 * SingleAreaDialoguesCollection objects made of AreaDialoguesBlock groups. It then splits each
 * language's dialogues into generic ones, whose names contain "[*]", and area-specific ones keyed
 * by a bracket-stripped name. SetDialogueToArea chooses between an area rule key and a generic
 * dialogue drawn from a shuffled index list, and hands the result to the trigger. The shuffled
 * list is sized for the current locale, so InitScrambledDialoguesIndices must run after
 * GenerateDialogues has loaded that locale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

[Serializable]
public class AreaDialoguesCollection
{
    //RULES
    public const string GENERIC_DIALOGUE_SYMBOL = "[*]";
    public const string OUTSIDE_AREA_SYMBOL = ":~:";
    /// <summary>
    /// Key of the rules used outside every area; a rule line ":~:..." yields this name because the
    /// area is the text between the first and last colon.
    /// </summary>
    public const string OUTSIDE_AREA_NAME = "~";

    /// <summary>
    /// GetNextDialogueKey compares identifiers against this same literal and returns false on a
    /// match, so no dialogue is set for that turn.
    /// </summary>
    public const string UNAVAILABLE_DIALOGUE_SYMBOL = "[...]";
    public const string AREA_RULE_SYMBOL = ":";
    public const string STANDARD_GROUP_SEPARATOR = ">";
    /// <summary>
    /// Matches "?(...)" non-greedily; the text inside the parentheses becomes the condition of the
    /// group written just before it.
    /// </summary>
    public const string CONDITION_REGEX = @"\?\(.*?\)";

    /// <summary>
    /// All three assets feed dialogue text, but only the Italian one is parsed for area rules, so
    /// the rules are shared by every language.
    /// </summary>
    public TextAsset dialogueFile_ita;
    public TextAsset dialogueFile_eng;
    public TextAsset dialogueFile_ptbr;

    public Dictionary<LANGUAGE, List<Dialogue>> allLocalesGenericDialogues => _allLocalesGenericDialogues;
    /// <summary>
    /// Indexes by the current locale, so it requires that locale's asset to have been loaded;
    /// otherwise the dictionary lookup throws.
    /// </summary>
    public List<Dialogue> genericDialogues => _allLocalesGenericDialogues[PersistentManager.instance.locale];

    /// <summary>
    /// Per language, maps "AREA IDENTIFIER" keys (uppercase dialogue name with the brackets
    /// removed) to dialogues.
    /// </summary>
    private Dictionary<LANGUAGE, Dictionary<string, Dialogue>> _allLocalesAreaSpecificDialogues = new Dictionary<LANGUAGE, Dictionary<string, Dialogue>>();

    public Dictionary<string, Dialogue> areaSpecificDialogues => _allLocalesAreaSpecificDialogues[PersistentManager.instance.locale];

    public GameObject areaContainer;

    private AreaGizmo[] areas;
    public DialogueTrigger trigger;
    /// <summary>
    /// True when the rules include the "~" area; decides whether positions outside any area use
    /// rules or fall back to generic dialogues.
    /// </summary>
    bool hasOutsideAreaDialogues = false;

    private Dictionary<LANGUAGE, List<Dialogue>> _allLocalesGenericDialogues = new Dictionary<LANGUAGE, List<Dialogue>>();
    public Dictionary<string, SingleAreaDialoguesCollection> allAreaDaddyDialoguesCollection => _allAreaDaddyDialoguesCollection;

    private Dictionary<string, SingleAreaDialoguesCollection> _allAreaDaddyDialoguesCollection = new Dictionary<string, SingleAreaDialoguesCollection>();

    /// <summary>
    /// Permutation of indices into the current locale's generic list, consumed in order from
    /// scrambledGenericIndex and reshuffled once used up.
    /// </summary>
    public List<int> scrambledGenericDialogueIndices;
    public int scrambledGenericIndex = 0;

    /// <summary>
    /// Counts the area-specific dialogues shown since the last generic one; compared against the
    /// area's genericSentenceEvery.
    /// </summary>
    private int genericDialogueCounter = 0;

    public void Init(bool shouldImmediatelyInitScrambleGenericIndices = false)
    {
        // Without a container, areas stays null and is still passed to AreaGizmo.CurrentPlayerArea
        // later.
        if(areaContainer != null)
        {
            areas = areaContainer.GetComponentsInChildren<AreaGizmo>();
        }
        else
        {
            Debug.LogWarning("AreaContainer in some AreaDialogueCollection is not set! Aren't there any mirror dialogues?");
        }
        GenerateDialogues();
        // Callers that pass false must call InitScrambledDialoguesIndices themselves before a
        // generic dialogue can be drawn.
        if (shouldImmediatelyInitScrambleGenericIndices)
        {
            InitScrambledDialoguesIndices();
        }
    }
    /// <summary>
    /// Reshuffles the existing permutation and restarts from its first entry, so no generic
    /// dialogue repeats until all have been shown.
    /// </summary>
    public void ScrambleGenericDialogues()
    {
        scrambledGenericDialogueIndices = Utils.Scramble(scrambledGenericDialogueIndices);

        scrambledGenericIndex = 0;
    }

    /// <summary>
    /// Returns true when a dialogue was handed to the trigger and false when nothing should be
    /// shown. Outside any area, rules are used only if a "~" rule exists; inside an area, a generic
    /// dialogue is forced once the counter reaches genericSentenceEvery. With genericSentenceEvery
    /// 3, three area dialogues raise the counter to 3, and the fourth call draws a generic one and
    /// resets it to 0.
    /// </summary>
    public bool SetDialogueToArea()
    {
        AreaGizmo playerArea = AreaGizmo.CurrentPlayerArea(areas, Globals.Player.transform.position);
        Dialogue nextDialogue = null;
        bool shouldSetGenericDialogue = false;

        if (playerArea == null)
        {
            shouldSetGenericDialogue = !hasOutsideAreaDialogues;
        }

        if (playerArea != null && playerArea.admitsGenericSentence && genericDialogueCounter >= playerArea.genericSentenceEvery)
        {
            shouldSetGenericDialogue = true;
        }

        if (!shouldSetGenericDialogue)
        {
            // Uppercased to match area names, which GenerateAreaRules also uppercases.
            string areaName = playerArea==null?OUTSIDE_AREA_NAME:playerArea.AreaName.ToUpper();

            Debug.Log(areaName);

            SingleAreaDialoguesCollection myArea;
            bool localAreaFound = _allAreaDaddyDialoguesCollection.TryGetValue(areaName, out myArea);
            // An area with no rule line falls back to the "~" rules if they exist, otherwise to a
            // generic dialogue.
            if (!localAreaFound)
            {
                if(hasOutsideAreaDialogues)
                {
                    myArea = _allAreaDaddyDialoguesCollection[OUTSIDE_AREA_NAME];
                }
                else
                {
                    shouldSetGenericDialogue = true;
                }
            }

            Debug.Log(shouldSetGenericDialogue);

            if (!shouldSetGenericDialogue)
            {
                string nextDialogueString;
                // The key is the area name, a space and the identifier, looked up among names
                // uppercased in GenerateDialoguesForSelectedTextAsset, so rule identifiers must be
                // written in that uppercase form.
                bool success = myArea.GetNextDialogueKey(out nextDialogueString);
                if(success == false)
                {
                    // A "[...]" identifier ends the call without touching the trigger or the
                    // counter.
                    return false;
                }
                if (nextDialogueString.Contains(GENERIC_DIALOGUE_SYMBOL))
                {
                    Debug.Log(nextDialogueString);
                    shouldSetGenericDialogue = true;
                }
                else
                {
                    genericDialogueCounter++;

                    Debug.Log(nextDialogueString);

                    Debug.Log(areaSpecificDialogues.Count);

                    // Throws KeyNotFoundException if no dialogue in the current locale has this
                    // key.
                    nextDialogue = areaSpecificDialogues[nextDialogueString];

                }
            }
        }

        if(shouldSetGenericDialogue)
        {
            // A locale with no generic dialogues reports nothing to show instead of indexing an
            // empty list.
            if (genericDialogues.Count == 0)
            {
                return false;
            }

            genericDialogueCounter = 0;

            // Draws through the permutation. With three generic dialogues and the order [2,0,1],
            // successive draws give items 2, 0 and 1, then the list is reshuffled.
            nextDialogue = genericDialogues[scrambledGenericDialogueIndices[scrambledGenericIndex]];
            scrambledGenericIndex++;
            if (scrambledGenericIndex >= scrambledGenericDialogueIndices.Count)
            {
                ScrambleGenericDialogues();
            }
        }

        trigger.SetDialogue(nextDialogue, false);
        return true;
    }

    /// <summary>
    /// Fills 0..n-1 for the current locale's generic count and shuffles it; with n = 3 it starts as
    /// [0,1,2]. It must be called again if the locale changes to one with a different count.
    /// </summary>
    public void InitScrambledDialoguesIndices()
    {
        var locale = PersistentManager.instance.locale;
        int amount = _allLocalesGenericDialogues[locale].Count;
        scrambledGenericDialogueIndices = new List<int>(amount);
        for (int i = 0; i < amount; i++)
        {
            scrambledGenericDialogueIndices.Add(i);
        }
        ScrambleGenericDialogues();
    }


    private void GenerateDialogues()
    {
        // Reads dialogueFile_ita.text unconditionally, so the Italian asset is required even
        // though the language loop below tolerates null assets.
        _allAreaDaddyDialoguesCollection = GenerateAreaRules(dialogueFile_ita);
        hasOutsideAreaDialogues = _allAreaDaddyDialoguesCollection.ContainsKey(OUTSIDE_AREA_NAME);

        // Each language is added with Dictionary.Add, so running this twice on one instance throws
        // on the duplicate language key; Init must run once.
        GenerateDialoguesForLanguage(dialogueFile_eng, LANGUAGE.ENG);
        GenerateDialoguesForLanguage(dialogueFile_ptbr, LANGUAGE.PT_BR);
        GenerateDialoguesForLanguage(dialogueFile_ita, LANGUAGE.ITA);
    }

    private void GenerateDialoguesForLanguage(TextAsset asset, LANGUAGE lang)
    {
        // A missing asset leaves that language without entries, and the locale-indexed properties
        // throw when that language is active.
        if (asset != null)
        {
            var genericDialogues = new List<Dialogue>();
            var areaSpecificDialogues = new Dictionary<string, Dialogue>();
            GenerateDialoguesForSelectedTextAsset(asset, genericDialogues, areaSpecificDialogues);
            _allLocalesGenericDialogues.Add(lang, genericDialogues);
            _allLocalesAreaSpecificDialogues.Add(lang, areaSpecificDialogues);
        }

    }

    private void GenerateDialoguesForSelectedTextAsset(TextAsset dialogueFile, List<Dialogue> genericDialogues, Dictionary<string, Dialogue> areaSpecificDialogues)
    {
        var dialogues = DialogueEncyclopedia.GenerateDialogues(dialogueFile);
        // First() throws if the asset produced no dialogues.
        Utils.LogVars(new object[] { dialogues.Count, dialogues.Keys.First() });
        foreach (Dialogue d in dialogues.Values)
        {
            string dname = d.name.ToUpper();
            if (dname.Contains(GENERIC_DIALOGUE_SYMBOL))
            {
                genericDialogues.Add(d);
            }
            else
            {
                // Greedy match from the first "[" to the last "]". Example: "Kitchen [Hello]"
                // uppercases to "KITCHEN [HELLO]", the match "[HELLO]" becomes "HELLO", and the
                // key is "KITCHEN HELLO".
                Match m = Regex.Match(dname, @"\[.*\]");
                if (m.Success)
                {
                    string result = m.Value;
                    result = result.Replace("[", "").Replace("]", "").Trim();
                    string keyedDialogueKey = dname.Replace(m.Value, result).Trim();
                    // Two names that reduce to the same key make Add throw.
                    areaSpecificDialogues.Add(keyedDialogueKey, d);
                }
                else
                {
                    Debug.LogError("Expected dialogue name: " + dname + "; to match regex [.*]");
                }
            }
        }
    }

    /// <summary>
    /// Turns each ":area:text" line into a SingleAreaDialoguesCollection. The text is split into
    /// groups at "&gt;" and at each "?(condition)", and each group is split into identifiers at
    /// whitespace; lines not starting with ":" are ignored.
    /// </summary>
    public static Dictionary<string, SingleAreaDialoguesCollection> GenerateAreaRules(TextAsset asset)
    {
        var txt = asset.text;
        var lines = txt.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

        var areaRules = new Dictionary<string, SingleAreaDialoguesCollection>();

        string[] separators = { STANDARD_GROUP_SEPARATOR };
        // An empty separator array makes string.Split split on whitespace, so "A B" becomes the
        // identifiers A and B.
        char[] nameDivs = new char[0];

        for (var i = 0; i < lines.Length; i++)
        {
            string s = lines[i];

            if (s.StartsWith(AREA_RULE_SYMBOL))
            {
                // Uses the last colon, so the area name may itself contain colons; ":Kitchen:A"
                // gives area "KITCHEN" and text "A".
                int iniziotesto = s.LastIndexOf(":");
                string area = s.Substring(1, iniziotesto - 1).ToUpper();
                s = s.Substring(iniziotesto + 1);

                List<Tuple<int, string>> conditions = new List<Tuple<int, string>>();
                Match match = Regex.Match(s, CONDITION_REGEX);
                // Each condition is recorded at its index, then replaced by ">". Later matches are
                // found further right in the already shortened text, so every recorded index
                // equals the final position of its ">". Example: "A B?(x)C>D" records x at 3 and
                // becomes "A B>C>D".
                while (match.Success)
                {
                    string conditionText = match.Value.Substring(2, match.Value.Length - 3).Trim();
                    var myCond = new Tuple<int, string>(match.Index, conditionText);
                    conditions.Add(myCond);
                    s = s.Replace(match.Value, STANDARD_GROUP_SEPARATOR);
                    match = Regex.Match(s, CONDITION_REGEX);
                }
                
                var groupIndeces = new List<int>();
                var matches = Regex.Matches(s, STANDARD_GROUP_SEPARATOR);
                foreach (Match m in matches)
                {
                    groupIndeces.Add(m.Index);
                }

                var areaDialoguesCollection = new SingleAreaDialoguesCollection(area);

                // Continuing the example, the groups are "A B", "C" and "D", and the separators
                // sit at indices 3 and 5.
                var dialogueNameGroupsStrings = s.Split(separators, StringSplitOptions.None);

                var currentConditionIdx = 0;
                for (var j = 0; j < dialogueNameGroupsStrings.Length; j++)
                {
                    AreaDialoguesBlock areaDialoguesBlock = new AreaDialoguesBlock();
                    if(currentConditionIdx < conditions.Count)
                    {
                        var currentCondition = conditions[currentConditionIdx];
                        // A condition belongs to the group ending at that separator; in the
                        // example, group "A B" gets condition x, because the separator at 3
                        // follows it.
                        if (groupIndeces[j] == currentCondition.Item1)
                        {
                            areaDialoguesBlock.condition = currentCondition.Item2;
                            currentConditionIdx++;
                        }
                    }
                    
                    var dialogueGroupOr = dialogueNameGroupsStrings[j].Split(nameDivs, StringSplitOptions.RemoveEmptyEntries);
                    areaDialoguesBlock.identifiers = dialogueGroupOr;

                    areaDialoguesCollection.dialogueGroups.Add(areaDialoguesBlock);

                }
                // Each area may have only one rule line, since Add throws on a repeated area name.
                areaRules.Add(areaDialoguesCollection.areaName, areaDialoguesCollection);
            }
        }
        return areaRules;
    }


}

/// <summary>
/// A group of identifiers played in order, with an optional condition that keeps the group active
/// until it evaluates true.
/// </summary>
public class AreaDialoguesBlock
{
    public string[] identifiers;
    public int index = 0;
    public string condition;

    /// <summary>
    /// Returns the identifier at index and advances. At the end of the last group it wraps to 0, so
    /// that group loops forever. At the end of an earlier group with a condition it steps back one,
    /// so the final identifier repeats until the condition holds. Without a condition, index stays
    /// at Length, which marks the group as done. Example: [A,B] with no condition and a following
    /// group gives A, then B, then the collection moves on.
    /// </summary>
    public string GetDialogeKey(bool isThereANextGroup)
    {
        string key = identifiers[index];
        index++;
        if (index >= identifiers.Length)
        {//We reached the end
            if (!isThereANextGroup)
            {
                index = 0;
            }
            else
            {
                if (!string.IsNullOrEmpty(condition))
                {
                    index--;
                }
            }
        }
        return key;
    }

    /// <summary>
    /// Unconditional groups finish once every identifier has been returned; conditional groups
    /// finish only when Globals.Variables.CalcBool reports the condition true, regardless of how
    /// many identifiers were shown.
    /// </summary>
    public bool IsConditionMetOrLastDialogueAlreadyDone()
    {
        if (string.IsNullOrEmpty(condition))
        {
            return index >= identifiers.Length;
        }
        return Globals.Variables.CalcBool(condition);
    }
}

/// <summary>
/// Ordered dialogue groups for one area; groupIndex only ever increases here, so progress through
/// the groups is one-way for the object's lifetime.
/// </summary>
public class SingleAreaDialoguesCollection
{
    public bool isOutsideArea;
    public string areaName;
    public int groupIndex;
    public List<AreaDialoguesBlock> dialogueGroups = new List<AreaDialoguesBlock>();

    public SingleAreaDialoguesCollection(string areaName)
    {
        this.isOutsideArea = areaName.Equals("~");
        this.areaName = areaName;
    }

    /// <summary>
    /// Skips finished groups, never past the last one, then takes the current group's next
    /// identifier. The key is set even when the method returns false for "[...]".
    /// </summary>
    public bool GetNextDialogueKey(out string key)
    {
        while (ShouldMoveToNextGroup())
        {
            groupIndex++;
        }
        string identifier = dialogueGroups[groupIndex].GetDialogeKey(IsThereANextGroup());
        key = areaName + " " + identifier;
        return !identifier.Equals("[...]");
    }

    private bool IsThereANextGroup()
    {
        return groupIndex < dialogueGroups.Count - 1;
    }

    /// <summary>
    /// The last group is never left, which is why its identifiers loop in GetDialogeKey.
    /// </summary>
    private bool ShouldMoveToNextGroup()
    {
        if (!IsThereANextGroup())
        {
            return false;
        }
        AreaDialoguesBlock groupIndexGroup = dialogueGroups[groupIndex];
        return groupIndexGroup.IsConditionMetOrLastDialogueAlreadyDone();
    }
}
