/// <summary>
/// Two display modes; Windowed is value zero, so unassigned fields default to it.
/// </summary>
public enum ScreenWindowType {
    Windowed,
    Fullscreen
}
