/*
 * Reports accessibility permission through two Action callbacks and can open the macOS
 * Accessibility privacy pane. RequestAccessibilityAccess only acts when not running as the macOS
 * player: there it raises the granted callback at once and logs a warning. On the macOS player it
 * returns without raising either callback.
 */
using System;
using System.Diagnostics;
using UnityEngine;

public class AccessibilityPermission : MonoBehaviour
{
    public Action OnAccessibilityAccessGranted;
    public Action OnAccessibilityAccessDenied;

    /// Requests accessibility access on macOS by prompting the user.
    public void RequestAccessibilityAccess()
    {
        if (Application.platform != RuntimePlatform.OSXPlayer)
        {
            OnAccessibilityAccessGranted?.Invoke();
            UnityEngine.Debug.LogWarning("Accessibility access is only applicable on macOS.");
        }
    }


    /// <summary>
    /// Opens the Accessibility settings in macOS System Preferences.
    /// </summary>
    public void OpenAccessibilitySettings()
    {
        try
        {
            var process = new Process();
            process.StartInfo.FileName = "x-apple.systempreferences:com.apple.preference.security?Privacy_Accessibility";
            // Shell execution is what lets the operating system resolve this settings URI scheme
            // instead of treating it as an executable path.
            process.StartInfo.UseShellExecute = true;
            process.Start();
            UnityEngine.Debug.Log("Opened Accessibility settings.");
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Failed to open Accessibility settings: " + e.Message);
        }
    }
}
