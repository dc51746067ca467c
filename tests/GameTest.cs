using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a fresh engine (no objects, clock at zero, the global tick pause off) and
/// its own data folder for prefs and saves.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
        Debug.echo = false;
        EngineLoop.Reset();
        ForgetGameState();
    }

    /// <summary>
    /// A new process's game state: singletons not yet made, a new game's stores, no load pending,
    /// ticks running.
    /// </summary>
    static void ForgetGameState()
    {
        foreach (var type in typeof(Globals).Assembly.GetTypes())
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                if ((f.Name == "_instance" || f.Name == "instance") && !f.IsInitOnly && !f.IsLiteral) f.SetValue(null, null);
        typeof(SceneAwaker).GetField("_cutsceneModeOnStart", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        Globals.SetupNewGame();
        SceneLoader.OnSceneTransitionCompleted();
        TickUpdate.pause = false;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        try { Directory.Delete(dataDir, true); } catch (IOException) { }
    }
}
