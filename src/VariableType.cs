/// <summary>
/// Three variable kinds; Boolean is value zero, so unassigned fields default to it.
/// </summary>
public enum VariableType
{
    Boolean,
    String,
    Integer
}
