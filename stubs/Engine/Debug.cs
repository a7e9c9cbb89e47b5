// Part of the Unity engine stand-in: Debug writes the log to standard output.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Each LogError or LogException call also adds one to Engine.ErrorCount.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) { Engine.Write("[log] " + message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Engine.Write("[warning] " + message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { Engine.ErrorCount++; Engine.Write("[error] " + message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception e) { Engine.ErrorCount++; Engine.Write("[exception] " + e); }
    }
}
