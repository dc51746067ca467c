/*
 * Records which dialogue ids count toward relic collection, and whether a dialogue adds new ones.
 * RelicScenesLists holds the level order for each area.
 */
using System.Collections.Generic;

// Arbitrary lists with the level order for relic collecting.
public class RelicScenesLists
{
    public static string[] DesertGreaterArea = { "00b Beach", "01 Desert", "02 Case", "04 DesertCity" };
    public static string[] VolcanoGreaterArea = { "06 Vulcano", "07 Cool Guy Bossfight" };
}
public class DialogueRelicsCollectorData
{
    public HashSet<string> registeredDialogueIds = new HashSet<string>();

    public bool Register(DialogueCollection dialogueCollection)
    {
        // A choice dialogue records the id of the dialogue that GetCorrectDialogue(false) returns,
        // but is never reported as new.
        if (dialogueCollection.HasChoice()) {
            string dialogueId = dialogueCollection.GetCorrectDialogue(false).name;
            registeredDialogueIds.Add(dialogueId);
            return false;
        }
        else {
            if (dialogueCollection.IgnoreForReports) {
                return false;
            }

            bool thisIsNewDialogue = false;
            // HashSet.Add returns false for a duplicate, so the result is true only if at least
            // one condition not flagged IgnoreForRelics brings an unseen id.
            foreach (Condition con in dialogueCollection.AllConditions()) {
                if (!con.IgnoreForRelics) {
                    if (registeredDialogueIds.Add(con.StrDialogueId)) {
                        thisIsNewDialogue = true;
                    }
                }
            }
            return thisIsNewDialogue;
        }
    }

    public int GetTotal()
    {
        return registeredDialogueIds.Count;
    }

    public bool Contains(string id)
    {
        return registeredDialogueIds.Contains(id);
    }
}
