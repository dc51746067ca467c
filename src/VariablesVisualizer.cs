using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the lists of variable references that IVariableReferencer objects hand to the variables
/// visualizer.
/// </summary>
public static class VariablesVisualizer
{
    // Longer comparators come first, so "<=" is not read as "<".
    private static readonly string[] ConditionSeparators = { " ", "&", "|", "!", "<=", ">=", "==", "<", ">", "%" };

    /// <summary>
    /// Adds one reference to variableName; blank names (unset fields) are skipped.
    /// </summary>
    public static void AddPlainVariableToList(this List<VariableReference> list, string variableName, MonoBehaviour referencer)
    {
        if (string.IsNullOrWhiteSpace(variableName))
            return;
        list.Add(new VariableReference(variableName.Trim(), referencer, false));
    }

    /// <summary>
    /// Adds a reference for each variable named in a condition such as "a &amp; !b" or
    /// "gems>=3"; number literals are not variables.
    /// </summary>
    public static void AddParametricConditionToList(this List<VariableReference> list, string condition, MonoBehaviour referencer)
    {
        if (string.IsNullOrWhiteSpace(condition))
            return;
        foreach (string name in condition.Split(ConditionSeparators, StringSplitOptions.RemoveEmptyEntries))
        {
            if (!int.TryParse(name, out _))
            {
                list.Add(new VariableReference(name, referencer, true));
            }
        }
    }
}
