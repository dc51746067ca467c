/*
 * Keeps game state that outlives scene loads in one MonoBehaviour: scene transition data, health,
 * font choice, language and audio volumes. The static accessor finds an existing component or
 * creates one, and Awake keeps the first one alive across loads. A transition fills the target
 * fields, and ResetSceneChangeFlags then makes the target the current scene and clears the pending
 * values. Language and volumes are read lazily from Prefs and cached, and the volume setters write
 * through to Prefs.
 */
using UnityEngine;

public class PersistentManager : MonoBehaviour
{
    [Header("Scene Data")]
    public bool sceneChangeFlag = true;
    /// <summary>
    /// -1 means no spawn point is pending; ResetSceneChangeFlags restores it.
    /// </summary>
    public int targetSpawnPointIndex = -1;
    public SceneData actualSceneData;
    public SceneData targetSceneData;
    public static readonly Color defaultBlackoutColor = new Color(64f / 255f, 49f / 255f, 68f / 255f);
    public Color lastBlackoutColor;

    [Header("Lady")]
    public float currentHealth = 0;
    public int totalHealth = 0;
    
    public int selectedFontIndex = 0;

    private static PersistentManager _instance;
    /// <summary>
    /// AddComponent runs Awake before the assignment below, so Awake sees a null _instance,
    /// registers the new object and marks it DontDestroyOnLoad.
    /// </summary>
    public static PersistentManager instance 
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<PersistentManager>();
                if (_instance == null)
                {
                    var obj = new GameObject("PersistentManager");
                    _instance = obj.AddComponent<PersistentManager>();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Three cases: first instance registers itself, a duplicate removes itself, and an instance
    /// the accessor already stored before its Awake still gets DontDestroyOnLoad.
    /// </summary>
    private void Awake() {
        // Singleton Setup
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (_instance != this)
        {
            // Another instance exists, destroy this one
            Destroy(this);
            return;
        }
        else
        {
            DontDestroyOnLoad(gameObject);
            return;
        }
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    public void SetupNewGame()
    {
        currentHealth = 0;
        totalHealth = 0;
    }

    public void ResetSceneChangeFlags()
    {
        // With no pending target, the current scene data is kept.
        actualSceneData = targetSceneData != null ? targetSceneData : actualSceneData;
        sceneChangeFlag = false;
        targetSceneData = null;
        targetSpawnPointIndex = -1;
        lastBlackoutColor = defaultBlackoutColor;
    }

    [Header("Localization Settings")]
    private LANGUAGE _locale = LANGUAGE.NOT_SET;

    public static LANGUAGE SystemLanguage() {
        if(Application.systemLanguage == UnityEngine.SystemLanguage.Italian) {
            return LANGUAGE.ITA;
        } else if(Application.systemLanguage == UnityEngine.SystemLanguage.Portuguese) {
            return LANGUAGE.PT_BR;
        } else {
            return LANGUAGE.ENG;
        }
    }

    public static LANGUAGE GetDefaultLanguage() {
        // The Prefs value is cached in _locale; if Prefs has no language, _locale stays NOT_SET
        // and the system language is computed again on each call.
        instance._locale = Prefs.getLanguage();
        if(instance._locale == LANGUAGE.NOT_SET) {
            return SystemLanguage();
        } else {
            return instance._locale;
        }
    }

    public LANGUAGE locale 
    {
        get => _locale == LANGUAGE.NOT_SET ? GetDefaultLanguage() : _locale;
        set => _locale = value;
    }

    float _generalVolume = 1f;

    public float generalVolume
    {
        get
        {
            return _generalVolume;
        }
    }

    /// <summary>
    /// A negative cache means not yet loaded, so the first get reads Prefs.
    /// </summary>
    float _bgmVolume = -1f;
    public float bgmVolume 
    {
        get {
            if(_bgmVolume < 0) _bgmVolume = Prefs.getVolume(AudioType.Music);
            Debug.Log("Got BGM Volume = " + _bgmVolume);
            return _bgmVolume;
        }
        set {
            Prefs.setVolume(AudioType.Music, value); 
            _bgmVolume = value;
        }
    }

    float _sfxVolume = -1f;
    public float sfxVolume
    {
        get 
        {
            if(_sfxVolume < 0) _sfxVolume = Prefs.getVolume(AudioType.Sound);
            return _sfxVolume;
        }
        set 
        {
            Prefs.setVolume(AudioType.Sound, value); 
            _sfxVolume = value;
        }
    }

    float _voiceVolume = -1f;
    public float voiceVolume
    {
        get 
        {
            if(_voiceVolume < 0) _voiceVolume = Prefs.getVolume(AudioType.Voice);
            return _voiceVolume;
        }
        set 
        {
            Prefs.setVolume(AudioType.Voice, value); 
            _voiceVolume = value;
        }
    }
}
