using UnityEngine;

/// <summary>
/// One use of a global variable by an object: which variable, who uses it, and whether the name
/// came out of a condition expression.
/// </summary>
public class VariableReference
{
    public string variableName;
    public MonoBehaviour referencer;
    public bool fromCondition;

    public VariableReference(string variableName, MonoBehaviour referencer, bool fromCondition)
    {
        this.variableName = variableName;
        this.referencer = referencer;
        this.fromCondition = fromCondition;
    }
}
