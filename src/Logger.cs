using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Gameplay trace log. Each line carries the file, member and line it was written from; callers
/// that forward their own caller info (VariableCollection) pass it on explicitly.
/// </summary>
public static class Logger
{
    public static void Log(string message,
        [CallerLineNumber] int lineNumber = 0,
        [CallerMemberName] string method = null,
        [CallerFilePath] string caller = null)
    {
        // Only the file name is kept, so "C:/Project/Assets/Scripts/Fallable.cs" reads as
        // "Fallable.cs".
        string file = string.IsNullOrEmpty(caller) ? "?" : Path.GetFileName(caller.Replace('\\', '/'));
        Debug.Log(message + "  [" + file + ":" + lineNumber + " " + method + "]");
    }
}
