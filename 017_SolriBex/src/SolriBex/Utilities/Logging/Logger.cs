/*
 * Wraps Unity's Debug logging with a type prefix and a global switch. Every call is dropped while
 * EnableLogging is false, which by default holds outside development builds; the one exception is
 * LogError called with bypass set.
 */
using System;
using UnityEngine;

namespace SolriBex.Utilities.Logging
{
    public static class Logger
    {
        // Default to true in development builds, false in release builds
        public static bool EnableLogging { get; set; } = Debug.isDebugBuild;

        public static void Log(string message)
        {
            if (!EnableLogging) return;
            Debug.Log($"[LOG]: {message}");
        }

        public static void LogWarning(string message)
        {
            if (!EnableLogging) return;
            Debug.LogWarning($"[WARNING]: {message}");
        }

        /// <summary>
        /// Pass bypass as true for errors that must appear even with logging off.
        /// </summary>
        public static void LogError(string message, bool bypass = false)
        {
            if (!EnableLogging && !bypass) return;
            Debug.LogError($"[ERROR]: {message}");
        }

        public static void LogException(Exception exception)
        {
            if (!EnableLogging) return;
            Debug.LogException(exception);
        }

        public static void LogFormat(string format, params object[] args)
        {
            if (!EnableLogging) return;
            Debug.LogFormat($"[LOG]: {format}", args);
        }
    }
}
