/*
 * Limits a DialogueCollection to the one inspector Condition, which replaces the inherited list
 * before the base Start runs.
 */
using UnityEngine;

public class SingleDialogueCollection : DialogueCollection
{
    [Header("Ignore everything above here!")]

    public Condition condition;

    protected override void Start()
    {
        conditions.Clear();
        conditions.Add(condition);

        base.Start();
    }

}
