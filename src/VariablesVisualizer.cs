using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the lists of variable references that IVariableReferencer objects hand to the variables
/// visualizer.
/// </summary>
public static class VariablesVisualizer
{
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
    /// Adds a reference for each variable a condition reads, parsed as VariableCollection.CalcBool
    /// parses it: the flags of "a &amp; !b", the non-number sides of "gems>=3", or a lone flag.
    /// </summary>
    public static void AddParametricConditionToList(this List<VariableReference> list, string condition, MonoBehaviour referencer)
    {
        if (string.IsNullOrWhiteSpace(condition))
            return;
        VariableCollection parser = Globals.Variables;
        string[] names;
        if (parser.IsBooleanExpression(condition))
            names = parser.GetArgumentsForBooleanExpression(condition).first;
        else if (parser.IsBinaryComparison(condition))
            names = parser.GetArgumentsForBinaryComparison(condition).first;
        else
            names = new[] { condition };
        foreach (string name in names)
        {
            if (!int.TryParse(name, out _))
            {
                list.Add(new VariableReference(name.ReplaceFirst("!", ""), referencer, true));
            }
        }
    }
}
