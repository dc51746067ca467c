using UnityEngine;

public static class Consts
{
    /// <summary>
    /// "Not set yet" marker for positions. It equals itself (NaN would not) and no real position
    /// takes it.
    /// </summary>
    public static readonly Vector2 InvalidVector = new Vector2(float.MinValue, float.MinValue);
}
