// Stand-in for the Unity engine's rendering side (not the real engine): renderers (sprite, mask, trail,
// line, particle), sprites, textures, materials, sorting layers, the camera (screen/world conversion from
// its position and size), the screen, the animator (a parameter store), particle systems, gizmos,
// immediate-mode GUI and Resources. Nothing is drawn: each keeps the state the game sets, and a blank
// texture is the placeholder art.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // ---------------------------------------------------------------- renderers

    /// <summary>Base of the renderers: on/off, sorting and materials.</summary>
    public class Renderer : Component
    {
        Material shared;
        Material[] sharedList;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName
        {
            get => SortingLayer.IDToName(sortingLayerID);
            set => sortingLayerID = SortingLayer.NameToID(value);
        }

        /// <summary>True while the renderer is on and its object active (there is no view culling).</summary>
        public bool isVisible => enabled && !destroyed && gameObject != null && gameObject.activeInHierarchy;

        /// <summary>The world box of what is drawn (zero size at the transform by default).</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Material sharedMaterial
        {
            get => shared;
            set { shared = value; sharedList = null; }
        }

        /// <summary>This renderer's own copy of the shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (shared == null || shared.owner != this)
                {
                    shared = shared != null ? new Material(shared) : new Material((Shader)null);
                    shared.owner = this;
                    sharedList = null;
                }
                return shared;
            }
            set { shared = value; sharedList = null; }
        }

        public Material[] materials
        {
            get => sharedList != null && sharedList.Length > 1 ? sharedList : new[] { material };
            set { sharedList = value == null ? null : (Material[])value.Clone(); shared = sharedList?.FirstOrDefault(); }
        }

        /// <summary>The world box of a local rectangle (min/max corners) placed by the transform.</summary>
        internal Bounds WorldBox(Vector2 min, Vector2 max)
        {
            var corners = new[] { new Vector3(min.x, min.y), new Vector3(max.x, min.y), new Vector3(max.x, max.y), new Vector3(min.x, max.y) }
                .Select(c => transform.TransformPoint(c)).ToList();
            var b = new Bounds();
            b.SetMinMax(new Vector3(corners.Min(c => c.x), corners.Min(c => c.y), corners.Min(c => c.z)),
                new Vector3(corners.Max(c => c.x), corners.Max(c => c.y), corners.Max(c => c.z)));
            return b;
        }
    }

    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    public class SpriteRenderer : Renderer
    {
        Sprite current;

        public Sprite sprite
        {
            get => current;
            set
            {
                current = value;
                if (drawMode == SpriteDrawMode.Simple && value != null) size = value.bounds.size;
            }
        }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        /// <summary>The drawn size for sliced and tiled sprites; follows the sprite in simple mode.</summary>
        public Vector2 size { get; set; } = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                if (current == null) return base.bounds;
                var local = current.bounds;
                Vector2 c = local.center, half = drawMode == SpriteDrawMode.Simple ? (Vector2)local.extents : size / 2f;
                if (drawMode != SpriteDrawMode.Simple) c = Vector2.zero;
                if (flipX) c.x = -c.x;
                if (flipY) c.y = -c.y;
                return WorldBox(c - half, c + half);
            }
        }
    }

    public class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                var local = sprite.bounds;
                return WorldBox(local.min, local.max);
            }
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public class ParticleSystemRenderer : Renderer { }

    /// <summary>A polyline's points, kept as set.</summary>
    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;
        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, Math.Max(0, value));
        }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    // ---------------------------------------------------------------- sprites and textures

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    /// <summary>A texture with a real pixel array (blank, i.e. clear, until set).</summary>
    public class Texture2D : Texture
    {
        Color[] pixels;
        int w, h;
        /// <summary>The sprites sliced from this texture (its sub-assets in the editor).</summary>
        internal readonly List<Sprite> slices = new List<Sprite>();

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width; h = height;
            format = textureFormat;
            pixels = new Color[Math.Max(0, width * height)];
        }

        public override int width { get => w; set { } }
        public override int height { get => h; set { } }
        public TextureFormat format { get; }

        public Color GetPixel(int x, int y) => pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public void Apply() { }

        /// <summary>Copies pixels from the active render texture into this one, at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (dx < 0 || dy < 0 || dx >= w || dy >= h) continue;
                    pixels[dy * w + dx] = src != null && sx >= 0 && sy >= 0 && sx < src.width && sy < src.height ? src.pixels[sy * src.width + sx] : Color.clear;
                }
        }

        // Clamped to the edge, as with the engine's default wrap mode.
        int Index(int x, int y) => Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1);
    }

    /// <summary>A render target: a pixel array that a camera's Render fills with its background colour.</summary>
    public class RenderTexture : Texture
    {
        internal Color[] pixels;

        public RenderTexture(int width, int height, int depth)
        {
            base.width = width; base.height = height; this.depth = depth;
            pixels = new Color[Math.Max(0, width * height)];
        }

        public int depth { get; set; }
        public static RenderTexture active { get; set; }
        public void Release() { }
    }

    /// <summary>A part of a texture drawn as a sprite: rect and pivot in pixels, bounds in world units.</summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        /// <summary>Local box round the pivot: e.g. a 32x32 rect, centre pivot, 16 ppu gives a 2x2 box at the origin.</summary>
        public Bounds bounds
        {
            get
            {
                var size = new Vector2(rect.width, rect.height) / pixelsPerUnit;
                var center = (new Vector2(rect.width, rect.height) / 2f - pivot) / pixelsPerUnit;
                return new Bounds(center, size);
            }
        }

        /// <summary>A sprite from a texture; the pivot is given as a fraction of the rect (0.5, 0.5 = centre).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            var sprite = new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
            texture?.slices.Add(sprite);
            return sprite;
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    /// <summary>A bag of shader properties by name.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        internal Renderer owner;    // the renderer this copy was made for by Renderer.material

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var v) ? v : Color.white;
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out var v) ? v : Vector2.zero;
        public void SetTextureScale(string name, Vector2 value) => scales[name] = value;
        public Vector2 GetTextureScale(string name) => scales.TryGetValue(name, out var v) ? v : Vector2.one;
    }

    /// <summary>The project's sorting layers, in drawing order (the names the game's scripts use).</summary>
    public struct SortingLayer
    {
        static readonly string[] names = { "Default", "Wall Below", "Units", "UI", "Over UI" };

        /// <summary>The layer's id; an unknown name gives the default layer (0).</summary>
        public static int NameToID(string name) => Math.Max(0, Array.IndexOf(names, name));
        /// <summary>The layer's name, or "" for an unknown id.</summary>
        public static string IDToName(int id) => id >= 0 && id < names.Length ? names[id] : "";
        public static bool IsValid(int id) => id >= 0 && id < names.Length;
    }

    // ---------------------------------------------------------------- camera and screen

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    /// <summary>The game window. A host or a test may set width and height; SetResolution changes them too.</summary>
    public static class Screen
    {
        static FullScreenMode mode = FullScreenMode.FullScreenWindow;

        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;

        /// <summary>A fresh start: the window back to full screen at 1920 by 1080.</summary>
        internal static void Reset()
        {
            width = 1920;
            height = 1080;
            mode = FullScreenMode.FullScreenWindow;
        }

        public static bool fullScreen
        {
            get => mode != FullScreenMode.Windowed;
            set => mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }
        public static FullScreenMode fullScreenMode { get => mode; set => mode = value; }

        /// <summary>The display's modes, smallest first.</summary>
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1366, height = 768, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            mode = fullscreenMode;
        }
    }

    /// <summary>A camera: converts between world, viewport and screen points from its transform, size and the screen.</summary>
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        /// <summary>The viewport part of the target, normalised (0..1).</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }
        public int renderCount { get; private set; }

        float? aspectOverride;
        public float aspect
        {
            get => aspectOverride ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => aspectOverride = value;
        }

        int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public Rect pixelRect => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight);
        public int pixelWidth => (int)Math.Round(pixelRect.width);
        public int pixelHeight => (int)Math.Round(pixelRect.height);

        /// <summary>The first enabled camera tagged "MainCamera" on an active object, else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                var all = FindObjectsOfType<Camera>();
                return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
            }
        }

        // Half the view's height in world units at the given distance along the view.
        float HalfHeight(float depth) => orthographic ? orthographicSize : Math.Abs(depth) * (float)Math.Tan(fieldOfView * Math.PI / 360.0);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hh = HalfHeight(local.z), hw = hh * aspect;
            return new Vector3(hw == 0 ? 0.5f : local.x / (2f * hw) + 0.5f, hh == 0 ? 0.5f : local.y / (2f * hh) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hh = HalfHeight(position.z), hw = hh * aspect;
            var local = new Vector3((position.x - 0.5f) * 2f * hw, (position.y - 0.5f) * 2f * hh, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            var r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var r = pixelRect;
            return ViewportToWorldPoint(new Vector3(r.width == 0 ? 0.5f : (position.x - r.x) / r.width, r.height == 0 ? 0.5f : (position.y - r.y) / r.height, position.z));
        }

        /// <summary>"Draws" the view: the target texture, if any, is filled with the background colour.</summary>
        public void Render()
        {
            renderCount++;
            if (targetTexture == null) return;
            for (int i = 0; i < targetTexture.pixels.Length; i++) targetTexture.pixels[i] = backgroundColor;
        }
    }

    // ---------------------------------------------------------------- animation and particles

    /// <summary>An animator without clips: it keeps its parameters and the state last played.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        /// <summary>The state last given to Play, if any.</summary>
        public string currentState { get; private set; }

        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters[name] = false;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => currentState = AnimatorStateInfo.Short(stateName);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(currentState);
    }

    /// <summary>The animator's current state, by name.</summary>
    public struct AnimatorStateInfo
    {
        const string BaseLayer = "Base Layer.";
        readonly string state;
        internal AnimatorStateInfo(string state) { this.state = state; }
        internal static string Short(string name) => name != null && name.StartsWith(BaseLayer) ? name.Substring(BaseLayer.Length) : name;

        /// <summary>Matches the state's name, alone or with its layer ("Base Layer.Idle").</summary>
        public bool IsName(string name) => state != null && Short(name) == state;
    }

    public class RuntimeAnimatorController : Object { }

    /// <summary>A particle system: play state and the module settings the game reads and writes.</summary>
    public class ParticleSystem : Component
    {
        float simSpeed = 1f;
        bool emissionOn = true, colorOn;
        MinMaxGradient colorGradient = new MinMaxGradient(Color.white);

        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public bool isEmitting => isPlaying && emissionOn;

        public void Play(bool withChildren = true)
        {
            isPlaying = true; isPaused = false;
            if (withChildren) foreach (var c in Children()) c.Play(false);
        }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren)
        {
            isPlaying = false; isPaused = false;
            if (withChildren) foreach (var c in Children()) c.Stop(false);
        }
        public void Pause(bool withChildren = true)
        {
            if (isPlaying) { isPlaying = false; isPaused = true; }
            if (withChildren) foreach (var c in Children()) c.Pause(false);
        }
        public void Clear(bool withChildren = true) { }

        IEnumerable<ParticleSystem> Children() => GetComponentsInChildren<ParticleSystem>(true).Where(p => p != this);

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        // Modules are views onto the system, as in the engine: setting a copy's property changes the system.
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem s) { system = s; }
            public float simulationSpeed { get => system.simSpeed; set => system.simSpeed = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem s) { system = s; }
            public bool enabled { get => system.emissionOn; set => system.emissionOn = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem system;
            internal ColorOverLifetimeModule(ParticleSystem s) { system = s; }
            public bool enabled { get => system.colorOn; set => system.colorOn = value; }
            public MinMaxGradient color { get => system.colorGradient; set => system.colorGradient = value; }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    // ---------------------------------------------------------------- gizmos and GUI

    /// <summary>Editor drawing aids: nothing is drawn; the colour is kept.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    /// <summary>Immediate-mode GUI: nothing is drawn; the texts of the current frame are kept.</summary>
    public static class GUI
    {
        static readonly List<string> texts = new List<string>();
        static int frame = -1;

        /// <summary>The texts drawn by Label and TextArea during the current frame, in order.</summary>
        public static IReadOnlyList<string> drawnThisFrame { get { Sync(); return texts; } }
        public static string lastLabel { get; private set; }
        public static string lastTextArea { get; private set; }

        static void Sync()
        {
            if (frame == Time.frameCount) return;
            frame = Time.frameCount;
            texts.Clear();
        }

        public static void Label(Rect position, string text) => Label(position, text, null);
        public static void Label(Rect position, string text, GUIStyle style)
        {
            Sync();
            texts.Add(text);
            lastLabel = text;
        }

        /// <summary>Shows the text in an editable box; no one types, so the same text comes back.</summary>
        public static string TextArea(Rect position, string text)
        {
            Sync();
            texts.Add(text);
            lastTextArea = text;
            return text;
        }
    }

    // ---------------------------------------------------------------- assets

    /// <summary>Assets by path: only what a host or a test registered; anything else loads as null.</summary>
    public static class Resources
    {
        public static readonly Dictionary<string, Object> Registered = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => Registered.TryGetValue(path, out var o) ? o as T : null;
        public static Object Load(string path) => Registered.TryGetValue(path, out var o) ? o : null;
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Sorts a renderer group as one; keeps its layer and order.</summary>
    public class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName
        {
            get => SortingLayer.IDToName(sortingLayerID);
            set => sortingLayerID = SortingLayer.NameToID(value);
        }
    }
}

namespace UnityEngine.U2D
{
    /// <summary>A set of packed sprites, looked up by name.</summary>
    public class SpriteAtlas : Object
    {
        public readonly List<Sprite> sprites = new List<Sprite>();
        public int spriteCount => sprites.Count;
        public Sprite GetSprite(string name) => sprites.FirstOrDefault(s => s.name == name);
    }
}
