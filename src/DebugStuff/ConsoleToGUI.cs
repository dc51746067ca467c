/*
 * Shows Unity log messages on screen. While enabled, the component listens to
 * Application.logMessageReceived and puts each message with its stack trace in front of one static
 * text buffer. OnGUI draws that buffer in an editable text area that covers almost the whole
 * screen.
 */
using UnityEngine;

namespace DebugStuff
{
    public class ConsoleToGUI : MonoBehaviour
    {
        /// <summary>
        /// Static, so every instance shares one buffer and the text outlives a single component.
        /// </summary>
        static string myLog = "";
        private string output;
        private string stack;

        void OnEnable()
        {
            DontDestroyOnLoad(this.gameObject);
            Application.logMessageReceived += Log;
        }

        void OnDisable()
        {
            Application.logMessageReceived -= Log;
        }

        public void Log(string logString, string stackTrace, LogType type)
        {
            output = logString;
            stack = stackTrace;
            myLog = output + "\nSTACK: " + stackTrace + "\n\n" + myLog;
            // New entries go at the front. Once the buffer passes 5000 characters it is cut to its
            // first 4000, which keeps the newest text and drops the oldest.
            if (myLog.Length > 5000)
            {
                myLog = myLog.Substring(0, 4000);
            }
        }

        void OnGUI()
        {
            myLog = GUI.TextArea(new Rect(10, 10, Screen.width - 10, Screen.height - 10), myLog);
        }
    }
}
