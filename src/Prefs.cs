using UnityEngine;

/// <summary>
/// Player settings kept in PlayerPrefs across runs: language, volumes, window mode and the
/// resolution of each mode.
/// </summary>
public static class Prefs
{
    private const string LANGUAGE_KEY = "KeyLanguage";
    private const string VOLUME_KEY = "KeyVolume";
    private const string SCREEN_TYPE_KEY = "KeyScreenType";
    private const string FULLSCREEN_WIDTH_KEY = "KeyFullscreenWidth";
    private const string FULLSCREEN_HEIGHT_KEY = "KeyFullscreenHeight";
    private const string WINDOWED_WIDTH_KEY = "KeyWindowedWidth";
    private const string WINDOWED_HEIGHT_KEY = "KeyWindowedHeight";

    /// <summary>
    /// NOT_SET until a language is chosen, so the system language is used meanwhile.
    /// </summary>
    public static LANGUAGE getLanguage()
    {
        return (LANGUAGE)PlayerPrefs.GetInt(LANGUAGE_KEY, (int)LANGUAGE.NOT_SET);
    }

    public static void setLanguage(LANGUAGE language)
    {
        PlayerPrefs.SetInt(LANGUAGE_KEY, (int)language);
    }

    /// <summary>
    /// Full volume (1) until set. Never negative, since PersistentManager reads a negative volume
    /// as "not loaded yet".
    /// </summary>
    public static float getVolume(AudioType audioType)
    {
        return Mathf.Max(0f, PlayerPrefs.GetFloat(VOLUME_KEY + audioType.ToString(), 1f));
    }

    public static void setVolume(AudioType audioType, float volume)
    {
        PlayerPrefs.SetFloat(VOLUME_KEY + audioType.ToString(), volume);
    }

    /// <summary>
    /// Stored as the enum's integer value. Until set, the current window mode is reported.
    /// </summary>
    public static ScreenWindowType getScreenType()
    {
        int defaultType = (int)(Screen.fullScreen ? ScreenWindowType.Fullscreen : ScreenWindowType.Windowed);
        return (ScreenWindowType)PlayerPrefs.GetInt(SCREEN_TYPE_KEY, defaultType);
    }

    public static void setScreenType(ScreenWindowType type)
    {
        PlayerPrefs.SetInt(SCREEN_TYPE_KEY, (int)type);
    }

    /// <summary>
    /// The display's resolution until one is chosen.
    /// </summary>
    public static Vector2Int getFullscreenResolution()
    {
        Resolution display = Screen.currentResolution;
        return new Vector2Int(
            PlayerPrefs.GetInt(FULLSCREEN_WIDTH_KEY, display.width),
            PlayerPrefs.GetInt(FULLSCREEN_HEIGHT_KEY, display.height));
    }

    public static void setFullscreenResolution(Vector2Int resolution)
    {
        PlayerPrefs.SetInt(FULLSCREEN_WIDTH_KEY, resolution.x);
        PlayerPrefs.SetInt(FULLSCREEN_HEIGHT_KEY, resolution.y);
    }

    /// <summary>
    /// The current window size until one is chosen.
    /// </summary>
    public static Vector2Int getWindowedResolution()
    {
        return new Vector2Int(
            PlayerPrefs.GetInt(WINDOWED_WIDTH_KEY, Screen.width),
            PlayerPrefs.GetInt(WINDOWED_HEIGHT_KEY, Screen.height));
    }

    public static void setWindowedResolution(Vector2Int resolution)
    {
        PlayerPrefs.SetInt(WINDOWED_WIDTH_KEY, resolution.x);
        PlayerPrefs.SetInt(WINDOWED_HEIGHT_KEY, resolution.y);
    }
}
