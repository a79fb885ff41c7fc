using System;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Asks for camera permission on macOS and reports the result through the two callbacks.
/// </summary>
public class CameraPermission : MonoBehaviour
{
    public Action OnCameraAccessGranted;
    public Action OnCameraAccessDenied;

    /// <summary>
    /// Requests camera access on macOS by prompting the user to enable it in settings.
    /// </summary>
    public void RequestCameraAccess()
    {
        // Off macOS it returns without calling either callback, so callers waiting on one will
        // wait forever.
        if (Application.platform != RuntimePlatform.OSXPlayer)
        {
            UnityEngine.Debug.LogWarning("Not running on macOS, skipping camera permission check.");
            return;
        }

        if (!Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            UnityEngine.Debug.Log("Requesting camera permission...");
            // The prompt answer may not be known right away, so the result is checked again after
            // one second. The component must stay enabled and alive for that delayed check to run.
            Application.RequestUserAuthorization(UserAuthorization.WebCam);
            // Wait a moment for permission delay in macOS
            Invoke(nameof(CheckCameraPermission), 1f);
        }
        else
        {
            CheckCameraPermission();
        }
    }

    /// <summary>
    /// Checks if camera access is granted. If denied, opens settings.
    /// </summary>
    private void CheckCameraPermission()
    {
        if (Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            UnityEngine.Debug.Log("Camera access is granted.");
            OnCameraAccessGranted?.Invoke();
        }
        else
        {
            UnityEngine.Debug.LogWarning("Camera access is denied. Opening Camera Privacy settings...");
            // Opens settings before raising the denied callback, so handlers run after the launch
            // attempt.
            OpenCameraSettings();
            OnCameraAccessDenied?.Invoke();
        }
    }


    /// <summary>
    /// Opens the Camera settings in macOS System Preferences.
    /// </summary>
    public void OpenCameraSettings()
    {
        try
        {
            var process = new Process();
            process.StartInfo.FileName = "x-apple.systempreferences:com.apple.preference.security?Privacy_Camera";
            process.StartInfo.UseShellExecute = true;
            process.Start();
            UnityEngine.Debug.Log("Opened Camera Privacy settings.");
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Failed to open Camera settings: " + e.Message);
        }
    }
}
