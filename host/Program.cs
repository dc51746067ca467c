using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// Starts the game's title scene, runs frames and prints the game's log. Each argument is a
    /// press (submit, cancel, up, down, left, right), followed by frames.
    /// </summary>
    public static class Program
    {
        const float SecondsAfterEachStep = 8f;

        public static int Main(string[] args)
        {
            Scenes.Start();
            EngineLoop.Run(SecondsAfterEachStep);
            Report();
            foreach (var key in args)
            {
                Console.WriteLine("> " + key);
                Scenes.Press(key);
                EngineLoop.Run(SecondsAfterEachStep);
                Report();
            }
            return 0;
        }

        static void Report()
        {
            var player = GameObject.FindWithTag("Player");
            var selected = UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;
            Console.WriteLine("[scene " + SceneManager.GetActiveScene().name + "; loading " + SceneLoader.isLoading
                + "; overlay alpha " + Globals.instance().ScreenOverlay.color.a.ToString("0.00")
                + (selected != null ? "; selected " + selected.name : "")
                + (player != null ? "; player at " + player.transform.position : "") + "]");
        }
    }
}
