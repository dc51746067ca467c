/// <summary>
/// Delegate type with no parameters and no return value, so subscribers receive no data.
/// </summary>
public delegate void OnTextShowed();
