using System;
using System.Diagnostics;
using System.IO;
using Debug = UnityEngine.Debug;
using LogType = UnityEngine.LogType;
using Application = UnityEngine.Application;
using UnityEngine;
using uLipSync;

public class CustomLogger : MonoBehaviour
{
    uLipSync.uLipSync test;

    /// <summary>
    /// Static so the static HandleLog can reach it; each logger's Awake overwrites it.
    /// </summary>
    private static string logFilePath;

    // Set while a write failure is being reported, so the report does not report itself again.
    private static bool reportingFailure;

    private void Awake()
    {
        // Determine the path to save log.txt in the StreamingAssets folder
        logFilePath = Path.Combine(Application.streamingAssetsPath, "log.txt");

        // Ensure the log.txt file exists
        if (!File.Exists(logFilePath))
        {
            // File.Create returns an open stream, and disposing it releases the handle before
            // later appends.
            using (FileStream fs = File.Create(logFilePath))
            {
                fs.Close();
            }
        }

        // Subscribe to the UnityEngine.Debug log event
        Application.logMessageReceived += HandleLog;

    }

    private void OnDestroy()
    {
        // Unsubscribe from the log event when the object is destroyed
        Application.logMessageReceived -= HandleLog;
    }

    // This method will be called whenever a log message is received
    private static void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Log the message to the file, including the timestamp and log level
        string logMessage = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{type}] {logString}\n";

        // Stack traces are written only for errors and exceptions.
        if (type == LogType.Error || type == LogType.Exception)
        {
            logMessage += $"StackTrace: {stackTrace}\n";
        }

        try
        {
            File.AppendAllText(logFilePath, logMessage);
        }
        catch (Exception e)
        {
            // This LogError is itself delivered to HandleLog while subscribed, so it also tries to
            // reach the file.
            if (!reportingFailure)
            {
                reportingFailure = true;
                try
                {
                    Debug.LogError($"Failed to write log: {e.Message}");
                }
                finally
                {
                    reportingFailure = false;
                }
            }
        }
    }
}
