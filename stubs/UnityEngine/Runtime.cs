// Stand-in for the Unity engine's runtime services (not the real engine): Time, Application, Debug,
// PlayerPrefs (a real key/value store saved under Application.persistentDataPath), the legacy Input
// read from what a caller set, TextAsset, ScriptableObject and the scene manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Holds engine-wide state in static members that the host drives. Time.BeginFrame advances the
    /// clocks and the frame count once per frame, and Input keys count as pressed on the following
    /// frame. PlayerPrefs loads its JSON file on first use and again whenever the data folder
    /// changes. The Reset methods return this state to its start values.
    /// </summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        static float frameDelta;
        internal static bool inFixedStep;

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            frameDelta = dt * timeScale;
            // Overwritten every frame, so a value set by the game is lost and the physics step
            // follows the scaled frame time. The engine keeps fixedDeltaTime as set and runs as
            // many fixed steps as the frame needs.
            fixedDeltaTime = frameDelta;
            time += frameDelta;
        }
        internal static void Reset() { time = unscaledTime = frameDelta = unscaledDeltaTime = 0; frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum SystemLanguage { English, Italian, Portuguese, Spanish, French, German, Unknown }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static bool quitRequested { get; private set; }
        public static string lastOpenedURL { get; private set; }
        /// <summary>The data folder: the GAME_DATA_DIR setting, else a folder under the system temp folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        /// <summary>
        /// Only records the request; the engine closes the player.
        /// </summary>
        public static void Quit() => quitRequested = true;
        /// <summary>
        /// Only records the address; the engine opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) => lastOpenedURL = url;
        internal static void Raise(string message, string trace, LogType type) => logMessageReceived?.Invoke(message, trace, type);
        internal static void Reset() { quitRequested = false; lastOpenedURL = null; systemLanguage = SystemLanguage.English; }
    }

    public static class Debug
    {
        /// <summary>Whether log lines are also written to the console (the host turns this on).</summary>
        public static bool echo = true;
        static void Write(object message, LogType type)
        {
            var text = message?.ToString() ?? "Null";
            if (echo) (type == LogType.Log ? Console.Out : Console.Error).WriteLine((type == LogType.Log ? "" : type + ": ") + text);
            Application.Raise(text, "", type);
        }
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception exception)
        {
            var frame = exception.StackTrace?.Split('\n')[0].Trim();
            Write(exception.GetType().Name + ": " + exception.Message + " " + frame, LogType.Exception);
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;
        static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.json");

        static Dictionary<string, object> Store()
        {
            if (values == null || loadedFrom != FilePath)
            {
                loadedFrom = FilePath;
                values = File.Exists(loadedFrom)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(loadedFrom)) ?? new Dictionary<string, object>()
                    : new Dictionary<string, object>();
            }
            return values;
        }
        internal static void Reload() => values = null;

        /// <summary>
        /// Writes the file on every set, while the engine keeps changes in memory until Save or
        /// quit.
        /// </summary>
        static void Set(string key, object value) { Store()[key] = value; Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Store().TryGetValue(key, out var v) && !(v is string) ? Convert.ToInt32(v) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Store().TryGetValue(key, out var v) && !(v is string) ? Convert.ToSingle(v) : defaultValue;
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Store()));
    }

    public enum KeyCode { None, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, LeftShift, RightShift, Space, Return, Escape, UpArrow, DownArrow, LeftArrow, RightArrow }

    /// <summary>The legacy input: keys and the mouse position that a caller (the host or a test) sets.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> pressedFrame = new Dictionary<KeyCode, int>();
        public static Vector3 mousePosition { get; set; }
        /// <summary>Presses a key for the next frame (and holds it until Release).</summary>
        public static void Press(KeyCode key) { held.Add(key); pressedFrame[key] = Time.frameCount + 1; }
        public static void Release(KeyCode key) => held.Remove(key);
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressedFrame.TryGetValue(key, out var f) && f == Time.frameCount;
        internal static void Reset() { held.Clear(); pressedFrame.Clear(); mousePosition = Vector3.zero; }
    }

    /// <summary>A text file asset; hosts and tests make one from a string or a file.</summary>
    public class TextAsset : Object
    {
        public TextAsset() { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; } = "";
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
        public override string ToString() => text;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.InitSerializedFields(so);
            var awake = type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            awake?.Invoke(so, null);
            var enable = type.GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            enable?.Invoke(so, null);
            return so;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal static readonly Scene DontDestroy = new Scene { name = "DontDestroyOnLoad", buildIndex = -1, handle = -1 };
        internal int handle;
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded => handle != 0;
        public GameObject[] GetRootGameObjects() { var h = handle; return EngineLoop.AllObjects().Where(g => g.transform.parent == null && g.scene.handle == h).ToArray(); }
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "", buildIndex = -1, handle = 1 };
        static int nextHandle = 2;
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCount => 1;
        public static Scene GetActiveScene() => active;
        /// <summary>
        /// Ignores the index and always gives the active scene. The engine throws for an index
        /// outside the loaded scenes.
        /// </summary>
        public static Scene GetSceneAt(int index) => active;

        static string NameOf(int index) => EngineLoop.ScenesInBuild[index];
        /// <summary>
        /// The mode is dropped here, so an additive load is queued the same way as a single one.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => EngineLoop.pendingScene = sceneName;
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadScene(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            EngineLoop.pendingScene = sceneName;
            return EngineLoop.pendingOperation = new AsyncOperation();
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);

        /// <summary>Makes the named scene the active one at once (the host's first scene, or a test's).</summary>
        public static Scene SetActive(string name)
        {
            active = new Scene { name = name, buildIndex = EngineLoop.ScenesInBuild.IndexOf(name), handle = nextHandle++ };
            return active;
        }
        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        internal static void Reset() { active = new Scene { name = "", buildIndex = -1, handle = 1 }; sceneLoaded = null; }
    }
}
