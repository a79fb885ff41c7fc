/*
 * Gives callers one front for the camera, hotkey and accessibility helpers. It attaches them as
 * components on its own GameObject and re-raises their callbacks through matching Action fields,
 * so callers subscribe in one place. Initialization must run before any other method, because
 * every request or settings method dereferences a helper field that only Initialization assigns.
 */
using UnityEngine;

public class PermissionManager : MonoBehaviour
{
    public System.Action OnCameraAccessGranted;
    public System.Action OnCameraAccessDenied;
    public System.Action OnHotkeyAdded;
    public System.Action OnHotkeyRemoved;
    public System.Action<KeyCode> OnHotkeyPressed;
    public System.Action OnAccessibilityAccessGranted;
    public System.Action OnAccessibilityAccessDenied;
    CameraPermission cameraPermission;
    HotkeyPermission hotkeyPermission;
    AccessibilityPermission accessibilityPermission;

    /// <summary>
    /// Initializes the PermissionManager and subscribes to its events.
    /// </summary>
    public void Initialization()
    {
        // The null checks keep a repeated call from adding a second helper component of the same
        // kind.
        if (cameraPermission == null)
            cameraPermission = gameObject.AddComponent<CameraPermission>();
        if (hotkeyPermission == null)
            hotkeyPermission = gameObject.AddComponent<HotkeyPermission>();
        if (accessibilityPermission == null)
            accessibilityPermission = gameObject.AddComponent<AccessibilityPermission>();

        // Each lambda reads this manager's field when it fires, not when it is attached, so
        // handlers added to the manager after Initialization still receive the events. Each call
        // to Initialization attaches another set of lambdas, so calling it twice makes every event
        // reach subscribers twice.
        cameraPermission.OnCameraAccessGranted += () => OnCameraAccessGranted?.Invoke();
        cameraPermission.OnCameraAccessDenied += () => OnCameraAccessDenied?.Invoke();
        hotkeyPermission.OnHotkeyAdded += () => OnHotkeyAdded?.Invoke();
        hotkeyPermission.OnHotkeyRemoved += () => OnHotkeyRemoved?.Invoke();
        hotkeyPermission.OnHotkeyPressed += key => OnHotkeyPressed?.Invoke(key);
        accessibilityPermission.OnAccessibilityAccessGranted += () => OnAccessibilityAccessGranted?.Invoke();
        accessibilityPermission.OnAccessibilityAccessDenied += () => OnAccessibilityAccessDenied?.Invoke();
    }

    /// <summary>
    /// Requests camera access.
    /// </summary>
    public void RequestCameraAccess()
    {
        cameraPermission.RequestCameraAccess();
    }

    /// <summary>
    /// Opens the camera settings.
    /// </summary>
    public void OpenCameraSettings()
    {
        cameraPermission.OpenCameraSettings();
    }

    /// <summary>
    /// Registers a global hotkey.
    /// </summary>
    public void AddHotkey(KeyCode key)
    {
        hotkeyPermission.AddHotkey(key);
    }

    /// <summary>
    /// Removes a global hotkey.
    /// </summary>
    public void RemoveHotkey(KeyCode key)
    {
        hotkeyPermission.RemoveHotkey(key);
    }

    /// <summary>
    /// Requests accessibility access on macOS.
    /// </summary>
    public void RequestAccessibilityAccess()
    {
        accessibilityPermission.RequestAccessibilityAccess();
    }

    /// <summary>
    /// Opens the Accessibility settings on macOS.
    /// </summary>
    public void OpenAccessibilitySettings()
    {
        accessibilityPermission.OpenAccessibilitySettings();
    }
}
