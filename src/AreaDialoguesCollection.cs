using System.Collections.Generic;

/// <summary>
/// One group of dialogue lines shown in order, with an optional condition to pass on to the next
/// group.
/// </summary>
public class AreaDialoguesBlock
{
    public string[] identifiers;
    public int index = 0;
    public string condition;

    /// <summary>
    /// At the end of the last group the lines loop from the start. A group with a condition stays
    /// on its final line until the condition holds; one without a condition moves past its end,
    /// which then counts as done.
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
    /// A group without a condition counts as finished once every line has been shown.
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
/// Dialogue for one area; the area name "~" marks lines outside any area.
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
    /// Skips every finished group before taking a line; the key is the area name, a space, then the
    /// identifier. Returns false when the identifier is the literal "[...]".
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

    private bool ShouldMoveToNextGroup()
    {
        // The last group is never left, which keeps groupIndex in range.
        if (!IsThereANextGroup())
        {
            return false;
        }
        AreaDialoguesBlock groupIndexGroup = dialogueGroups[groupIndex];
        return groupIndexGroup.IsConditionMetOrLastDialogueAlreadyDone();
    }
}
