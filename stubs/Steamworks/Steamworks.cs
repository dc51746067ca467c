// Stand-in for Steamworks.NET (not the real library): Steam is a sign-in service here, with no network.
// SteamAPI.Init always succeeds; stats and achievements are kept in memory; the callbacks the scripts
// register are queued by the calls that cause them and raised by SteamAPI.RunCallbacks, which
// SteamManager calls every frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2,
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
    }

    public static class SteamAPI
    {
        static readonly List<Action> queued = new List<Action>();

        /// <summary>The app id the callbacks report.</summary>
        public static uint AppId { get; set; } = 480;
        internal static bool IsInitialized { get; private set; }

        public static bool Init()
        {
            IsInitialized = true;
            return true;
        }

        public static void Shutdown() => IsInitialized = false;

        /// <summary>Raises the callbacks queued since the last call.</summary>
        public static void RunCallbacks()
        {
            var now = queued.ToArray();
            queued.Clear();
            foreach (var raise in now) raise();
        }

        internal static void Post<T>(T result) where T : struct => queued.Add(() => Callback<T>.Dispatch(result));
    }

    /// <summary>A registered handler for the Steam results of type T.</summary>
    public sealed class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);

        static readonly List<Callback<T>> registered = new List<Callback<T>>();
        readonly DispatchDelegate handler;

        Callback(DispatchDelegate handler) { this.handler = handler; }

        /// <summary>Registers the handler; a new registration of the same handler replaces the older one.</summary>
        public static Callback<T> Create(DispatchDelegate func)
        {
            registered.RemoveAll(c => c.handler == func);
            var callback = new Callback<T>(func);
            registered.Add(callback);
            return callback;
        }

        public void Unregister() => registered.Remove(this);

        internal static void Dispatch(T result)
        {
            foreach (var callback in registered.ToArray()) callback.handler?.Invoke(result);
        }
    }

    /// <summary>The current user's achievements, kept in memory.</summary>
    public static class SteamUserStats
    {
        static readonly HashSet<string> achieved = new HashSet<string>();
        static readonly List<string> unstored = new List<string>();

        public static bool RequestCurrentStats()
        {
            if (!SteamAPI.IsInitialized) return false;
            SteamAPI.Post(new UserStatsReceived_t { m_nGameID = SteamAPI.AppId, m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = achieved.Contains(pchName);
            return SteamAPI.IsInitialized;
        }

        public static bool SetAchievement(string pchName)
        {
            if (!SteamAPI.IsInitialized) return false;
            if (achieved.Add(pchName)) unstored.Add(pchName);
            return true;
        }

        /// <summary>Stores what was set: each newly unlocked achievement, then the stats, are reported.</summary>
        public static bool StoreStats()
        {
            if (!SteamAPI.IsInitialized) return false;
            foreach (var name in unstored)
                SteamAPI.Post(new UserAchievementStored_t { m_nGameID = SteamAPI.AppId, m_rgchAchievementName = name });
            unstored.Clear();
            SteamAPI.Post(new UserStatsStored_t { m_nGameID = SteamAPI.AppId, m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (bAchievementsToo)
            {
                achieved.Clear();
                unstored.Clear();
            }
            return SteamAPI.IsInitialized;
        }
    }
}
