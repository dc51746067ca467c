/*
 * Holds a variable name, value and type; no behaviour here.
 */
using UnityEngine;

public class VariableSetter : MonoBehaviour
{
    public string VariableName;
    public string VariableValue;
    public VariableType VariableType = VariableType.String;
}
