// Stand-in for the Unity engine's player loop (not the real engine): the host's part. It keeps the live
// objects, sends their messages, steps frames (fixed update, 2D contacts, update, coroutines, Invoke
// timers, late update, GUI, end of frame, deferred destroys, scene loads) and clones objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(Object obj, float time)> destroys = new List<(Object, float)>();
        static List<MonoBehaviour> deferredAwake;
        internal static string pendingScene;
        internal static AsyncOperation pendingOperation;

        /// <summary>Builders for the scenes the game loads by name: each creates that scene's objects.</summary>
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        /// <summary>Scene names in build order, so build indices map to names.</summary>
        public static readonly List<string> ScenesInBuild = new List<string>();

        internal static IEnumerable<GameObject> AllObjects() => objects.Where(o => !o.destroyed).ToList();
        internal static void Register(GameObject go) => objects.Add(go);

        /// <summary>Forgets every object, timer and scene, and resets the clock: a fresh start for a test.</summary>
        public static void Reset()
        {
            foreach (var go in objects) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            objects.Clear(); pendingStart.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear();
            deferredAwake = null; pendingScene = null; pendingOperation = null;
            SceneBuilders.Clear(); ScenesInBuild.Clear();
            SceneManager.Reset();
            Time.Reset();
            // Every reset seeds Random with 0, so each test run draws the same numbers, unlike
            // Unity, which seeds its generator differently at each start.
            Random.InitState(0);
            PlayerPrefs.Reload();
            Input.Reset();
            Application.Reset();
            Screen.Reset();
            UnityEngine.InputSystem.InputSystem.Reset();
        }

        /// <summary>Creates objects as a loaded scene would: every Awake and OnEnable runs after all are built.</summary>
        public static void BuildScene(Action build)
        {
            var outer = deferredAwake;
            deferredAwake = new List<MonoBehaviour>();
            try { build(); }
            finally
            {
                var list = deferredAwake;
                deferredAwake = outer;
                foreach (var mb in list) if (mb && mb.gameObject.activeInHierarchy) EnsureAwake(mb);
            }
        }

        /// <summary>
        /// Fills the serialized fields left null, as the engine's deserializer does for a new
        /// component: strings become "", arrays and lists empty, events, curves and serializable
        /// classes new instances.
        /// </summary>
        internal static void InitSerializedFields(object target, int depth = 0)
        {
            // Nesting stops after depth 7 here, while Unity's serializer goes down to a depth of
            // 10 before it gives up.
            if (depth > 7) return;
            foreach (var f in AllFields(target.GetType()))
            {
                if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))) continue;
                if (f.GetValue(target) != null) continue;
                var t = f.FieldType;
                object value = null;
                if (t == typeof(string)) value = "";
                else if (t.IsArray && t.GetArrayRank() == 1) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
                else if (!t.IsValueType && !t.IsAbstract && !t.IsInterface && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                    && (t.IsSerializable && !(t.Namespace ?? "").StartsWith("System") || t == typeof(AnimationCurve)) && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    value = Activator.CreateInstance(t);
                    InitSerializedFields(value, depth + 1);
                }
                if (value != null) f.SetValue(target, value);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb) || !c.gameObject.activeInHierarchy) return;
            if (deferredAwake != null) deferredAwake.Add(mb); else EnsureAwake(mb);
        }

        internal static void EnsureAwake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
                if (mb.enabled) Send(mb, "OnEnable");
            }
            if (!mb.started && mb.enabled && !pendingStart.Contains(mb)) pendingStart.Add(mb);
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        static MethodInfo FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsAbstract).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            methodCache[(type, name)] = m;
            return m;
        }

        internal static void Send(MonoBehaviour mb, string name, object arg = null)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) return;
            try
            {
                var ps = m.GetParameters();
                var result = m.Invoke(mb, ps.Length == 0 ? null : new[] { arg });
                if (result is IEnumerator e && name != "Awake") StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }

        // ---- activation ----
        internal static List<(MonoBehaviour mb, bool was)> ActiveStates(GameObject root)
        {
            var list = new List<(MonoBehaviour, bool)>();
            if (root == null) return list;
            foreach (var g in root.SelfAndDescendants(true))
                foreach (var mb in g.components.OfType<MonoBehaviour>()) list.Add((mb, g.activeInHierarchy));
            return list;
        }

        internal static void ApplyActiveChanges(List<(MonoBehaviour mb, bool was)> before)
        {
            foreach (var (mb, was) in before)
            {
                if (mb.destroyed) continue;
                bool now = mb.gameObject.activeInHierarchy;
                if (was == now) continue;
                if (now)
                {
                    if (!mb.awoken) { if (deferredAwake != null) deferredAwake.Add(mb); else EnsureAwake(mb); }
                    else if (mb.enabled) { Send(mb, "OnEnable"); EnsureAwake(mb); }
                }
                else
                {
                    if (mb.awoken && mb.enabled) Send(mb, "OnDisable");
                    StopAllCoroutines(mb);
                }
            }
        }

        // ---- frames ----
        static List<MonoBehaviour> Live() => objects.Where(o => !o.destroyed && o.activeInHierarchy)
            .SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(m => m.enabled && m.awoken && !m.destroyed).ToList();

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                var list = pendingStart.ToList();
                pendingStart.Clear();
                foreach (var mb in list)
                {
                    if (mb.destroyed || mb.started || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
        }

        static void Broadcast(string message)
        {
            foreach (var mb in Live()) if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Send(mb, message);
        }

        /// <summary>Runs one frame of the given length in seconds (scaled by Time.timeScale).</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.BeginFrame(deltaTime);
            RunStarts();
            Time.inFixedStep = true;
            // Each Step sends exactly one FixedUpdate and makes one 2D contact pass, whatever the
            // frame length. Unity instead runs as many fixed steps as Time.fixedDeltaTime calls
            // for, possibly none. For example, a 0.1 second Step with a 0.02 fixed step gives one
            // FixedUpdate here but five in Unity.
            Broadcast("FixedUpdate");
            ResumeCoroutines(Phase.Fixed);
            Physics2D.StepContacts();
            Time.inFixedStep = false;
            RunStarts();
            Broadcast("Update");
            ResumeCoroutines(Phase.Update);
            RunInvokes();
            Broadcast("LateUpdate");
            // OnGUI is sent once per frame with no event phases, unlike Unity, which calls it at
            // least twice per frame, for layout and repaint, and again for each input event.
            Broadcast("OnGUI");
            ResumeCoroutines(Phase.EndOfFrame);
            RunDestroys();
            if (pendingScene != null) LoadPendingScene();
        }

        /// <summary>Runs frames of the given length for the given game time.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / deltaTime - 1e-4));
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }

        /// <summary>Runs frames until the condition holds or the time runs out; returns whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f, float deltaTime = 1f / 60f)
        {
            for (float t = 0; t <= maxSeconds; t += deltaTime)
            {
                if (condition()) return true;
                Step(deltaTime);
            }
            return condition();
        }

        // ---- coroutines ----
        enum Phase { Fixed, Update, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            co.yielded.Push(false);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co) { if (co != null) Finish(co); }
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines.Where(c => c.owner == (object)owner && c.root == routine).ToList()) Finish(co);
        }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => ReferenceEquals(c.owner, owner)).ToList()) Finish(co);
        }
        static void Finish(Coroutine co) { co.done = true; coroutines.Remove(co); }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                object y;
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Finish(co); return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    bool yielded = co.yielded.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    // A nested routine that ends without yielding still costs its caller a frame.
                    if (yielded) continue;
                    y = null;
                }
                else y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction) && more) { co.stack.Push(nested); co.yielded.Push(false); continue; }
                co.yielded.Pop(); co.yielded.Push(true);
                co.wait = y;
                co.frame = Time.frameCount;
                co.startTime = Time.time;
                co.startRealtime = Time.unscaledTime;
                return;
            }
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            var w = co.wait;
            switch (w)
            {
                case WaitForFixedUpdate _: return phase == Phase.Fixed;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
            }
            if (phase != Phase.Update) return false;
            switch (w)
            {
                case null: return Time.frameCount > co.frame;
                case WaitForSeconds s: return Time.time >= co.startTime + s.seconds - 1e-5f && Time.frameCount > co.frame;
                case WaitForSecondsRealtime r: return Time.unscaledTime >= co.startRealtime + r.waitTime - 1e-5f && Time.frameCount > co.frame;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return Time.frameCount > co.frame;
            }
        }

        static void ResumeCoroutines(Phase phase)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done) continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                if (Ready(co, phase)) Advance(co);
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float time) => invokes.Add((owner, method, Time.time + time));
        static void RunInvokes()
        {
            foreach (var inv in invokes.ToList())
            {
                if (!invokes.Contains(inv) || Time.time < inv.time - 1e-5f) continue;
                invokes.Remove(inv);
                if (!inv.owner) continue;
                Send(inv.owner, inv.method);
            }
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            obj.destroyPending = true;
            destroys.Add((obj, Time.time + t));
        }

        static void RunDestroys()
        {
            foreach (var d in destroys.ToList())
            {
                if (Time.time + 1e-5f < d.time) continue;
                destroys.Remove(d);
                if (d.obj) DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var all = go.SelfAndDescendants(true).ToList();
                foreach (var g in all)
                    foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                        if (mb.awoken && mb.enabled && g.activeInHierarchy) Send(mb, "OnDisable");
                foreach (var g in all)
                    foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
                        if (mb.awoken) Send(mb, "OnDestroy");
                foreach (var g in all)
                {
                    foreach (var c in g.components) { c.destroyed = true; if (c is MonoBehaviour m) StopAllCoroutines(m); }
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "OnDisable");
                    Send(mb, "OnDestroy");
                }
                c.destroyed = true;
                if (c is MonoBehaviour m) StopAllCoroutines(m);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        // ---- scenes ----
        internal static void LoadPendingScene()
        {
            var name = pendingScene;
            var op = pendingOperation;
            pendingScene = null; pendingOperation = null;
            foreach (var go in objects.Where(o => o.transform.parent == null && !o.dontDestroyOnLoad && !o.destroyed).ToList()) DestroyNow(go);
            foreach (var d in destroys.Where(d => !d.obj).ToList()) destroys.Remove(d);
            var scene = SceneManager.SetActive(name);
            if (SceneBuilders.TryGetValue(name, out var build)) BuildScene(build);
            if (op != null) op.isDone = true;
            SceneManager.RaiseLoaded(scene);
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original is ScriptableObject so) { var copy = (ScriptableObject)MemberwiseCopy(so); copy.name = so.name + "(Clone)"; return copy; }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) throw new ArgumentException("Cannot instantiate " + original);
            var map = new Dictionary<object, object>();
            GameObject clone = null;
            BuildScene(() =>
            {
                clone = CloneTree(source, map);
                clone.name = source.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, false);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
                foreach (var pair in map.ToList()) if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
            });
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            map[src] = go;
            var srcT = src.transform;
            if (srcT is RectTransform) go.AddComponent<RectTransform>();
            map[srcT] = go.transform;
            go.transform.localPosition = srcT.localPosition;
            go.transform.localRotation = srcT.localRotation;
            go.transform.localScale = srcT.localScale;
            if (srcT is RectTransform sr) ((RectTransform)go.transform).CopyRect(sr);
            go.SetActive(src.activeSelf);
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                map[c] = copy;
                copy.Attach(go);
                go.components.Add(copy);
            }
            foreach (var child in srcT.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        /// <summary>
        /// Every instance field below Component and MonoBehaviour is copied, including private and
        /// non-serialized ones. Unity's Instantiate copies only serialized fields and leaves the
        /// rest as the new object's constructor set them. So a private counter carries over into
        /// the clone here but not in Unity.
        /// </summary>
        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            foreach (var f in AllFields(src.GetType()))
            {
                if (f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(MonoBehaviour)) continue;
                var v = f.GetValue(src);
                f.SetValue(dst, Remap(v, map));
            }
            if (src is Behaviour b) ((Behaviour)dst).SetEnabledSilently(b.enabled);
            if (!(dst is MonoBehaviour)) return;
            if (dst.gameObject.activeInHierarchy && deferredAwake != null) deferredAwake.Add((MonoBehaviour)dst);
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var mapped)) return mapped;
            // An event listener on a copied object calls the copy, as the inspector's listeners do.
            if (v is Delegate d && d.Target != null && map.TryGetValue(d.Target, out var target)) return Delegate.CreateDelegate(d.GetType(), target, d.Method);
            if (v is Array arr && arr.GetType().GetElementType() is Type et && (typeof(Object).IsAssignableFrom(et) || !et.IsValueType))
            {
                var copy = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(Remap(arr.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (var item in list) copy.Add(Remap(item, map));
                return copy;
            }
            var type = v.GetType();
            if (!type.IsValueType && !(v is Object) && !(v is string) && !(v is Delegate) && type.IsSerializable && type.Namespace != "System")
            {
                var copy = MemberwiseCopy(v);
                map[v] = copy;
                foreach (var f in AllFields(type)) f.SetValue(copy, Remap(f.GetValue(v), map));
                return copy;
            }
            // A serializable struct holding references (a selectable's navigation) is copied with them remapped.
            if (type.IsValueType && type.IsSerializable && type.Namespace != "System" && AllFields(type).Any(f => typeof(Object).IsAssignableFrom(f.FieldType)))
            {
                var copy = MemberwiseCopy(v);
                foreach (var f in AllFields(type)) f.SetValue(copy, Remap(f.GetValue(v), map));
                return copy;
            }
            return v;
        }

        static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static object MemberwiseCopy(object o) => memberwise.Invoke(o, null);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly Stack<bool> yielded = new Stack<bool>();
        internal object wait;
        internal int frame;
        internal float startTime, startRealtime;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        /// <summary>
        /// keepWaiting is always false here, so this instruction never waits when it is iterated
        /// directly. The delay is measured only by the loop's Ready check, from waitTime. In Unity,
        /// keepWaiting itself compares real time against the end of the wait.
        /// </summary>
        public override bool keepWaiting => false;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    /// <summary>
    /// Unity's AsyncOperation also has allowSceneActivation, priority and a completed event; this
    /// stub has only isDone and progress.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// progress jumps straight from 0 to 1 here, whereas Unity reports values in between while
        /// a load is under way.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
    }
}
