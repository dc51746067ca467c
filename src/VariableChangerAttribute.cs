/*
 * Exec reads the inspector fields each time it is called and hands the change to
 * Globals.Variables. Set passes the type and raw text for the store to convert, and Increase
 * passes a parsed amount. Randomize first builds a value in RandomValue from VariableType and
 * VariableValue.
 */
using System;
using UnityEngine;

/// <summary>
/// An inspector-set change to one global variable: set it from text, increase it, or give it a
/// random value. Exec applies it; a blank name changes nothing.
/// </summary>
[Serializable]
public class VariableChangerAttribute
{
    public string VariableName = "";
    public VariableChangerAttributeOperation Operation = VariableChangerAttributeOperation.Set;
    public VariableType VariableType = VariableType.Boolean;
    [Tooltip("Set: the new value. Increase: the amount (1 if blank). Randomize: the exclusive maximum for integers, comma-separated choices for strings.")]
    public string VariableValue = "";

    public void Exec()
    {
        if (string.IsNullOrWhiteSpace(VariableName))
            return;

        switch (Operation)
        {
            case VariableChangerAttributeOperation.Set:
                Globals.Variables.SetVarObjectFromString(VariableName, VariableType, VariableValue);
                break;
            case VariableChangerAttributeOperation.Increase:
                // Increase ignores VariableType. Unparsable text falls back to a step of 1, so "5"
                // adds 5 and "x" adds 1.
                Globals.Variables.IncreaseInt(VariableName, int.TryParse(VariableValue, out int amount) ? amount : 1);
                break;
            case VariableChangerAttributeOperation.Randomize:
                Globals.Variables.SetVarObject(VariableName, RandomValue());
                break;
        }
    }

    private object RandomValue()
    {
        switch (VariableType)
        {
            case VariableType.Boolean:
                // Integer Random.Range excludes its maximum, so this yields 0 or 1, an even coin.
                return UnityEngine.Random.Range(0, 2) == 1;
            case VariableType.Integer:
                // With "6" the result is 0 to 5; unparsable text acts as 2, giving 0 or 1.
                return UnityEngine.Random.Range(0, int.TryParse(VariableValue, out int max) ? max : 2);
            default:
                // Every non-boolean, non-integer type lands here: "a, b,c" picks "a", "b" or "c"
                // after trimming.
                string[] choices = VariableValue.Split(',');
                return choices[UnityEngine.Random.Range(0, choices.Length)].Trim();
        }
    }
}
