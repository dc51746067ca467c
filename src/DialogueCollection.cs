/*
 * Chooses which dialogue an NPC plays from an ordered list of conditions and tracks how often each
 * has played. GetCorrectDialogue returns the dialogue of the first condition whose variable test
 * and play limit pass; when updating, it marks the dialogue read in DialogueRelicsCollector, bumps
 * the play count, sets the condition's after-execution variable and attaches its finish event.
 * GetNextDialogue then follows a player's choice into nested choice conditions, or a linkTo id.
 * Play counts are saved and loaded by dialogue id through ISaveable, and the conditions' variables
 * are reported through IVariableReferencer.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// One entry of a collection: the variable test that gates it, the dialogue id it plays, how many
/// times it may play, and what happens afterwards.
/// </summary>
[System.Serializable]
public class Condition
{
    public ConditionType type;
    public string parameter;
    /// <summary>
    /// Zero or less means no limit.
    /// </summary>
    public int maximumReproduceCount;
    public string StrDialogueId;
    /// <summary>
    /// Dialogue id of a condition in the same collection to play next when no choice applies; blank
    /// means none.
    /// </summary>
    public string linkTo;

    [Header("After Execution")]
    public bool isAfterExecFolderOpen;
    /// <summary>
    /// Set to toValue each time this condition's dialogue is taken with updating on.
    /// </summary>
    public string turnThisVariable;
    public bool toValue;
    public UnityEvent andThenDo;
    /// <summary>
    /// Only has effect when andThenDo has listeners; see GetDialogueForCondition.
    /// </summary>
    public bool andDecidingDialogueMode = true;

    [Header("Choices")]
    public int choiceCount;
    public int lastUserChoiceIndex = -1;
    /// <summary>
    /// Reached by choice index from GetNextDialogue, and also searched by id for linkTo.
    /// </summary>
    public List<Condition> choicesDialogues = new List<Condition>();

    [Header("Relics")]
    public bool IgnoreForRelics;

    /// <summary>
    /// Times this condition's dialogue was taken with updating on; saved and restored by dialogue
    /// id.
    /// </summary>
    internal int reproducedCount;

    /// <summary>
    /// ParamIsTrue and ParamIsFalse also need Globals.Variables.CalcBool on the parameter to give
    /// true or false; any other type depends only on the play limit.
    /// </summary>
    internal bool IsTrue()
    {
        switch (type)
        {
            case ConditionType.ParamIsTrue:
                return Globals.Variables.CalcBool(parameter) && CheckReproduceCount();
            case ConditionType.ParamIsFalse:
                return !Globals.Variables.CalcBool(parameter) && CheckReproduceCount();
            default:
                return CheckReproduceCount();
        }
    }

    private bool CheckReproduceCount()
    {
        // With a limit of 2, true while reproducedCount is 0 or 1.
        return maximumReproduceCount <= 0 || maximumReproduceCount > reproducedCount;
    }
}

public class DialogueCollection : MonoBehaviour,ISaveable, IVariableReferencer
{
    public List<Condition> conditions = new List<Condition>();
    protected DialogueTrigger trigger;
    public bool IgnoreForReports = false;
    /// <summary>
    /// Caches the trigger and repeats the registration done in Awake.
    /// </summary>
    protected virtual void Start()
    {
        trigger = GetComponent<DialogueTrigger>();
        RegisterToRelicCollector();
    }

    private void Awake()
    {
        Globals.instance().RegisterNPC(this);
        RegisterToRelicCollector();
    }

    public void RegisterToRelicCollector()
    {
        DialogueRelicsCollector.instance.Register(Utils.CurrentSceneName(), this);
    }

    public Dialogue GetCorrectDialogue()
    {
        return GetCorrectDialogue(true);
    }
    /// <summary>
    /// List order is priority: the first true condition wins, so an earlier always-true condition
    /// hides later ones. With shouldUpdate false nothing is marked, counted or set, so the call
    /// only peeks. Returns null when none apply.
    /// </summary>
    public Dialogue GetCorrectDialogue(bool shouldUpdate)
    {
        foreach (Condition c in conditions)
        {
            if (c.IsTrue())
            {
                if (shouldUpdate)
                {
                    UpdateAlreadyHeardDialogues(c);
                }
                
                return GetDialogueForCondition(c, shouldUpdate);
            }
        }
        return null;
    }

    /// <summary>
    /// True when some dialogue would play now and it has not been read in the current save.
    /// </summary>
    internal bool isThereNewDialogue()
    {
        Dialogue dialogue = GetCorrectDialogue(false);
        return dialogue != null && !DialogueRelicsCollector.instance.IsDialogueReadInThisSave(dialogue.name);
    }

    /// <summary>
    /// Records the id both in this scene's all-time read set and in the current save's read set.
    /// </summary>
    private void UpdateAlreadyHeardDialogues(Condition condition)
    {
        string dialogue_id = condition.StrDialogueId;
        DialogueRelicsCollector.instance.SetDialogueRead(Utils.CurrentSceneName(), dialogue_id, false); //All heard dialogues so far
        DialogueRelicsCollector.instance.SetDialogueReadForSingleSave(dialogue_id); //Dialogue is recorded only in current saved game file
    }
    /// <summary>
    /// The Dialogue object comes from the encyclopedia, so the finish event and mode flag are
    /// written onto it on every call. increase counts a play and sets the after-execution variable.
    /// </summary>
    private Dialogue GetDialogueForCondition(Condition condition, bool increase)
    {
        string dialogue_id = condition.StrDialogueId;
        if (increase)
        {
            condition.reproducedCount += 1;
            setAfterExecutionVariable(condition.turnThisVariable, condition.toValue);
        }
        Dialogue dialogue = Globals.DialogueEncyclopedia.GetDialogue(dialogue_id);
        dialogue.EventWhenFinished = condition.andThenDo;
        // The event decides the dialogue mode only if it has something to run and the condition
        // allows it.
        dialogue.IsEventDecidingDialogueMode = !Utils.EventIsEmpty(condition.andThenDo) && condition.andDecidingDialogueMode;
        return dialogue;
    }

    private void setAfterExecutionVariable(string varName, bool value)
    {
        Globals.Variables.SetBool(varName, value);
    }

    /// <summary>
    /// Finds the condition that produced dialogue by id anywhere in the tree; a valid choice index
    /// wins, otherwise a non-blank linkTo is followed. Neither path checks IsTrue, and each
    /// returned dialogue counts as played. Null ends the chain.
    /// </summary>
    internal Dialogue GetNextDialogue(Dialogue dialogue, int currentChoice)
    {
        Condition origin = GetConditionByName(dialogue.name);
        if (origin == null)
        {
            return null;
        }
        if (currentChoice >= 0 && currentChoice < origin.choicesDialogues.Count)
        {
            return GetDialogueForCondition(origin.choicesDialogues[currentChoice], true);
        }
        else if (origin.linkTo != null && !"".Equals(origin.linkTo.Trim()))
        {
            Condition next = GetConditionByName(origin.linkTo);
            if (next != null)
            {
                return GetDialogueForCondition(next, true);
            }
        }
        return null;
    }



    private Condition GetConditionByName(string dialogueId)
    {
        return GetConditionByNameInCollection(dialogueId, conditions, true);
    }

    /// <summary>
    /// Depth first: each condition is compared before its nested choices, so the first match in
    /// that order is returned.
    /// </summary>
    private Condition GetConditionByNameInCollection(string dialogueId, List<Condition> conditionList, bool recursive)
    {
        if (conditionList == null || conditionList.Count == 0)
        {
            return null;
        }
        foreach (var condition in conditionList)
        {
            if (condition.StrDialogueId.Equals(dialogueId))
            {
                return condition;
            }
            else if (recursive)
            {
                Condition selection = GetConditionByNameInCollection(dialogueId, condition.choicesDialogues, recursive);
                if (selection != null)
                {
                    return selection;
                }
            }
        }
        return null;
    }

    internal HashSet<Condition> AllConditions()
    {
        return AllConditions(this.conditions);
    }

    /// <summary>
    /// Descends into choicesDialogues only when choiceCount is positive, so a choice list with a
    /// zero count is left out. The HashSet keeps one entry for a Condition object reached twice.
    /// </summary>
    internal HashSet<Condition> AllConditions(List<Condition> conditions)
    {
        HashSet<Condition> all = new HashSet<Condition>();
        foreach (Condition condition in conditions)
        {
            all.Add(condition);
            if (condition.choiceCount > 0)
            {
                foreach (var item in AllConditions(condition.choicesDialogues))
                {
                    all.Add(item);
                }
            }
        }
        return all;
    }
    /// <summary>
    /// Ids of every condition AllConditions collects, duplicates merged.
    /// </summary>
    internal HashSet<string> AllDialoguedIds()
    {
        var set = new HashSet<string>(AllConditions().ToList().ConvertAll( x => x.StrDialogueId));
        return set;
    }

    /// <summary>
    /// Two collections are equal when they hold the same set of dialogue ids, whatever their order
    /// or nesting.
    /// </summary>
    public override bool Equals(object obj)
    {
        //Check for null and compare run-time types.
        if ((obj == null) || !this.GetType().Equals(obj.GetType()))
        {
            return false;
        }
        else
        {
            var thisSet = AllDialoguedIds();
            var compSet = ((DialogueCollection)obj).AllDialoguedIds();
            if (thisSet.Count != compSet.Count)
            {
                return false;
            }
            foreach(var example in compSet)
            {
                if (!thisSet.Contains(example))
                {
                    return false;
                }
            }
            return true;
        }
    }

    public override int GetHashCode()
    {
        int result = 1;
        Debug.Log(AllDialoguedIds().Count);
        Debug.Log(string.Join(" - ", AllDialoguedIds()));
        foreach (var e in AllDialoguedIds())
        {
            // Adds the ids' hashes, so the order they were added in does not matter, as in Equals;
            // int overflow wraps.
            result += e.GetHashCode();
        }
        Debug.Log("p");
        Debug.Log(result);
        return result;
    }

    public System.Type GetSaveStructType()
    {
        return typeof(SaveableSystem.DialogueCollectionSaveStruct);
    }

    public MonoBehaviour GetComponentReference()
    {
        return this;
    }

    /// <summary>
    /// Restores play counts for top-level conditions only, matching by dialogue id; saved ids with
    /// no matching condition are ignored, and conditions with no saved id keep their count.
    /// </summary>
    public void LoadFromObject(object obj, string saveFileVersion)
    {
        SaveableSystem.DialogueCollectionSaveStruct saveData = SaveLoadComponents.CastLoadedObjectTo<SaveableSystem.DialogueCollectionSaveStruct>(obj);
        foreach (var c in this.conditions)
        {
            foreach (var savedC in saveData.conditions)
            {
                if (c.StrDialogueId.Equals(savedC.StrDialogueId))
                {
                    c.reproducedCount = savedC.reproducedCount;
                }
            }
        }
    }

    /// <summary>
    /// Writes one entry per distinct top-level dialogue id; a repeated id keeps the count of its
    /// first condition. Nested choice conditions are not written.
    /// </summary>
    public object GetSaveStructObject()
    {
        SaveableSystem.DialogueCollectionSaveStruct saveStruct = new SaveableSystem.DialogueCollectionSaveStruct();
        saveStruct.conditions = new List<SaveableSystem.ConditionSaveStruct>();
        foreach (var c in this.conditions)
        {
            var exists = false;
            foreach (var savedC in saveStruct.conditions)
            {
                if (savedC.StrDialogueId.Equals(c.StrDialogueId))
                {
                    exists = true;
                    break;
                }
            }
            if (!exists)
            {
                var newSavedC = new SaveableSystem.ConditionSaveStruct();
                newSavedC.StrDialogueId = c.StrDialogueId;
                newSavedC.reproducedCount = c.reproducedCount;
                saveStruct.conditions.Add(newSavedC);
            }
        }

        return saveStruct;
    }

    public List<VariableReference> GetVariableReferences()
    {
        var references = new List<VariableReference>();
        return GetReferencesForConditions(this.conditions, references);
    }

    /// <summary>
    /// Walks the whole tree, including every non-empty choice list, adding each condition's
    /// after-execution variable and parameter.
    /// </summary>
    private List<VariableReference> GetReferencesForConditions(List<Condition> conditions,List<VariableReference> references)
    {
        foreach(var r in conditions)
        {
            VariablesVisualizer.AddPlainVariableToList(references, r.turnThisVariable,this);
            VariablesVisualizer.AddParametricConditionToList(references, r.parameter, this); 
            if (r.choicesDialogues.Count > 0)
            {
                references = GetReferencesForConditions(r.choicesDialogues, references);
            }
        }
        return references;
    }

    /// <summary>
    /// Looks only at top-level conditions.
    /// </summary>
    internal bool HasChoice()
    {
        foreach (var c in this.conditions)
        {
            if (c.choiceCount > 0)
            {
                return true;
            }
        }
        return false;
    }
}
