using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.XInput;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

/// <summary>
/// General helpers: delayed calls, UI triggers, vector and number maths, random picks, logging,
/// dialogue-script argument parsing and input checks. Several are also used as extension methods.
/// </summary>
public static class Utils
{
    #region Coroutines

    /// <summary>
    /// Runs action on host after delay seconds. A delay of 0 or less still waits one frame, so the
    /// action never runs inline; the call dies with host.
    /// </summary>
    public static void ExecuteDelayed(Action action, MonoBehaviour host, float delay = 0f)
    {
        host.StartCoroutine(DelayedCall(action, delay));
    }

    private static IEnumerator DelayedCall(Action action, float delay)
    {
        if (delay <= 0f)
        {
            yield return null;
        }
        else
        {
            yield return new WaitForSeconds(delay);
        }
        action?.Invoke();
    }

    #endregion

    #region UI events

    /// <summary>
    /// Adds an entry to target's EventTrigger, adding the EventTrigger first when target has none.
    /// </summary>
    public static void AddTrigger(GameObject target, EventTriggerType type, UnityAction<BaseEventData> callback)
    {
        EventTrigger trigger = target.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = target.AddComponent<EventTrigger>();
        }
        AddTrigger(trigger, type, callback);
    }

    /// <summary>
    /// Appends an entry for type calling callback. A missing trigger adds nothing.
    /// </summary>
    public static void AddTrigger(EventTrigger trigger, EventTriggerType type, UnityAction<BaseEventData> callback)
    {
        if (trigger == null) return;
        var entry = new EventTrigger.Entry { eventID = type };
        entry.callback.AddListener(callback);
        trigger.triggers.Add(entry);
    }

    /// <summary>
    /// True for null and for an event with no listener at all; runtime listeners count too.
    /// </summary>
    public static bool EventIsEmpty(UnityEvent e)
    {
        return e == null || e.listenerCount == 0;
    }

    public static UnityEvent GetUnityEvent(UnityAction action)
    {
        var e = new UnityEvent();
        e.AddListener(action);
        return e;
    }

    #endregion

    #region Numbers and vectors

    public static bool NearEnough(float a, float b, float delta)
    {
        return Mathf.Abs(a - b) <= delta;
    }

    /// <summary>
    /// True when a and b are at most delta apart; z counts unless ignoreZ is set.
    /// </summary>
    public static bool NearEnough(this Vector3 a, Vector3 b, float delta = 0.05f, bool ignoreZ = false)
    {
        Vector3 difference = a - b;
        if (ignoreZ)
        {
            difference.z = 0f;
        }
        return difference.magnitude <= delta;
    }

    public static Vector3 SetX(this Vector3 v, float x)
    {
        v.x = x;
        return v;
    }

    public static Vector2 SetY(this Vector2 v, float y)
    {
        v.y = y;
        return v;
    }

    public static Vector3 SetY(this Vector3 v, float y)
    {
        v.y = y;
        return v;
    }

    public static Vector3 SetZ(this Vector3 v, float z)
    {
        v.z = z;
        return v;
    }

    public static Vector3 SetZ(this Vector2 v, float z)
    {
        return new Vector3(v.x, v.y, z);
    }

    public static bool isZero(this float f, float delta = 0.0001f)
    {
        return Mathf.Abs(f) <= delta;
    }

    public static bool isZero(this Vector2 v, float delta = 0.0001f)
    {
        return v.magnitude <= delta;
    }

    /// <summary>
    /// Rounds away from zero: 0.3 gives 1, -0.6 gives -1 and 0 stays 0.
    /// </summary>
    public static int NaturalCeil(float f)
    {
        return f > 0f ? Mathf.CeilToInt(f) : Mathf.FloorToInt(f);
    }

    /// <summary>
    /// Rounds each component away from zero, so (0.7, -0.2) gives (1, -1).
    /// </summary>
    public static Vector2Int NaturalCeil(this Vector2 v)
    {
        return new Vector2Int(NaturalCeil(v.x), NaturalCeil(v.y));
    }

    /// <summary>
    /// Rounds x and y to the pixel grid (Globals.PPU pixels per unit); z is kept.
    /// </summary>
    public static Vector3 Snap(this Vector3 v)
    {
        float ppu = Globals.PPU;
        return new Vector3(Mathf.Round(v.x * ppu) / ppu, Mathf.Round(v.y * ppu) / ppu, v.z);
    }

    public static float UnclampedLerp(float a, float b, float t)
    {
        return a + (b - a) * t;
    }

    public static int Clamp(int value, int min, int max)
    {
        return value < min ? min : value > max ? max : value;
    }

    /// <summary>
    /// Angle of the direction from b to a, in [0, 360), plus offset. An offset of -180 turns it
    /// into the heading from a to b.
    /// </summary>
    public static float DegreesBetween(Vector3 a, Vector3 b, float offset = 0f)
    {
        float degrees = Mathf.Atan2(a.y - b.y, a.x - b.x) * Mathf.Rad2Deg;
        if (degrees < 0f)
        {
            degrees += 360f;
        }
        return degrees + offset;
    }

    /// <summary>
    /// Turns from from towards to, clockwise or counter-clockwise, by the fraction t of that turn.
    /// Equal angles give from for every t.
    /// </summary>
    public static float LerpAngle(float from, float to, bool clockwise, float t)
    {
        float counterClockwiseTurn = ((to - from) % 360f + 360f) % 360f;
        float turn = clockwise && counterClockwiseTurn > 0f ? counterClockwiseTurn - 360f : counterClockwiseTurn;
        return from + turn * t;
    }

    /// <summary>
    /// True once current has reached or passed final along the line from start to final.
    /// </summary>
    public static bool HasSurpassedFinal(Vector2 current, Vector2 start, Vector2 final)
    {
        Vector2 path = final - start;
        return Vector2.Dot(current - start, path) >= path.sqrMagnitude;
    }

    /// <summary>
    /// Like HasSurpassedFinal, but only the main axis of the move is tested; the other axis is
    /// free.
    /// </summary>
    public static bool HasSurpassedFinalOrtogonal(Vector2 current, Vector2 start, Vector2 final)
    {
        Vector2 path = final - start;
        if (Mathf.Abs(path.x) > Mathf.Abs(path.y))
        {
            return path.x > 0f ? current.x >= final.x : current.x <= final.x;
        }
        return path.y > 0f ? current.y >= final.y : current.y <= final.y;
    }

    /// <summary>
    /// Between minCount and maxCount random points inside area, at least minDistance apart.
    /// </summary>
    public static List<Vector2> GenerateSpawnPoints(int minCount, int maxCount, float minDistance, Collider2D area)
    {
        int count = Random.Range(minCount, maxCount + 1);
        int maxAttempts = count * 100;
        var points = new List<Vector2>();
        Bounds bounds = area.bounds;
        for (int attempt = 0; points.Count < count && attempt < maxAttempts; attempt++)
        {
            var point = new Vector2(Random.Range(bounds.min.x, bounds.max.x), Random.Range(bounds.min.y, bounds.max.y));
            if (!area.OverlapPoint(point)) continue;
            // In the second half of the attempts the distance rule is dropped, so a crowded area
            // still yields count points.
            bool spaced = attempt >= maxAttempts / 2 || points.TrueForAll(p => Vector2.Distance(p, point) >= minDistance);
            if (spaced)
            {
                points.Add(point);
            }
        }
        return points;
    }

    #endregion

    #region Collections

    /// <summary>
    /// Shuffles list in place and returns it.
    /// </summary>
    public static List<T> Scramble<T>(List<T> list)
    {
        Shuffle(list);
        return list;
    }

    /// <summary>
    /// Shuffles array in place and returns it.
    /// </summary>
    public static T[] Scramble<T>(T[] array)
    {
        Shuffle(array);
        return array;
    }

    private static void Shuffle<T>(IList<T> items)
    {
        for (int i = items.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T swap = items[i];
            items[i] = items[j];
            items[j] = swap;
        }
    }

    /// <summary>
    /// A random element other than exclude; exclude itself only when nothing else is there.
    /// </summary>
    public static T RandomElement<T>(T[] array, T exclude)
    {
        T[] candidates = array.Where(e => !EqualityComparer<T>.Default.Equals(e, exclude)).ToArray();
        if (candidates.Length == 0)
        {
            candidates = array;
        }
        return candidates[Random.Range(0, candidates.Length)];
    }

    public static T RandomElement<T>(this List<T> list)
    {
        return list[Random.Range(0, list.Count)];
    }

    /// <summary>
    /// The transform of list closest to to.
    /// </summary>
    public static Transform Nearest(this List<Transform> list, Transform to)
    {
        return list.OrderBy(t => Vector3.Distance(t.position, to.position)).FirstOrDefault();
    }

    /// <summary>
    /// Destroys every element (a component takes its whole GameObject with it) and empties list.
    /// </summary>
    public static void DestroyAll<T>(List<T> list) where T : UnityEngine.Object
    {
        foreach (T item in list)
        {
            if (item == null) continue;
            UnityEngine.Object.Destroy(item is Component component ? component.gameObject : item);
        }
        list.Clear();
    }

    /// <summary>
    /// a, or b when a is missing or destroyed.
    /// </summary>
    public static T Coalesce<T>(T a, T b) where T : UnityEngine.Object
    {
        return a ? a : b;
    }

    #endregion

    #region Strings and logging

    public static bool IsEmpty(this string s)
    {
        return string.IsNullOrEmpty(s);
    }

    /// <summary>
    /// Logs the values on one line, separated by commas.
    /// </summary>
    public static void LogVars(params object[] values)
    {
        Debug.Log(string.Join(", ", values.Select(v => v == null ? "null" : v.ToString())));
    }

    public static string CurrentSceneName()
    {
        return SceneManager.GetActiveScene().name;
    }

    #endregion

    #region Dialogue-script arguments

    // Each parser reads args[index] and returns false when it is missing or does not parse; the
    // out value is then the type's default.

    /// <summary>
    /// args[index], or null when there are fewer arguments.
    /// </summary>
    public static string ParseString(string[] args, int index)
    {
        return index >= 0 && index < args.Length ? args[index] : null;
    }

    public static bool TryParseInt(string[] args, int index, out int value)
    {
        return int.TryParse(ParseString(args, index), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }

    public static bool TryParseBool(string[] args, int index, out bool value)
    {
        return bool.TryParse(ParseString(args, index), out value);
    }

    /// <summary>
    /// Reads milliseconds and gives seconds: "500" gives 0.5.
    /// </summary>
    public static bool TryParseMsToSeconds(string[] args, int index, out float seconds)
    {
        bool parsed = float.TryParse(ParseString(args, index), NumberStyles.Float, CultureInfo.InvariantCulture, out float ms);
        seconds = ms / 1000f;
        return parsed;
    }

    /// <summary>
    /// Reads pixels and gives world units (Globals.PPU pixels per unit).
    /// </summary>
    public static bool TryParsePxToUnits(string[] args, int index, out float units)
    {
        bool parsed = float.TryParse(ParseString(args, index), NumberStyles.Float, CultureInfo.InvariantCulture, out float px);
        units = parsed ? px / Globals.PPU : 0f;
        return parsed;
    }

    /// <summary>
    /// Reads an HTML colour ("#RRGGBB", "#RRGGBBAA") or a colour name ("red").
    /// </summary>
    public static bool TryParseColor(string[] args, int index, out Color color)
    {
        return ColorUtility.TryParseHtmlString(ParseString(args, index), out color);
    }

    /// <summary>
    /// An int for "3", a bool for "true"/"false", else the text itself; null when missing.
    /// </summary>
    public static object TryParseIntBoolString(string[] args, int index)
    {
        string text = ParseString(args, index);
        if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number)) return number;
        if (bool.TryParse(text, out bool flag)) return flag;
        return text;
    }

    #endregion

    #region Player and input

    /// <summary>
    /// The player the collider belongs to, or null.
    /// </summary>
    public static PlayerMainController PlayerFromCollision(this Collider2D c)
    {
        return c.GetComponentInParent<PlayerMainController>();
    }

    public static bool IsUsingPlayStationController()
    {
        return IsUsingGamepad<DualShockGamepad>();
    }

    public static bool IsUsingXBoxController()
    {
        return IsUsingGamepad<XInputController>();
    }

    // True when the player's input is on the gamepad scheme and the current pad is a T.
    private static bool IsUsingGamepad<T>() where T : Gamepad
    {
        var input = Globals.Player.GetComponent<PlayerInput>();
        return input != null && input.IsUsingController() && Gamepad.current is T;
    }

    #endregion
}
