/*
 * Keeps an in-memory list of key codes and announces changes through Action callbacks. AddHotkey
 * appends a key and raises OnHotkeyAdded. RemoveHotkey raises OnHotkeyRemoved only when the key
 * was present. HandleHotkeyPress logs a key and forwards it to OnHotkeyPressed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HotkeyPermission : MonoBehaviour
{
    private List<KeyCode> registeredHotkeys = new List<KeyCode>();

    public Action OnHotkeyAdded;
    public Action OnHotkeyRemoved;
    public Action<KeyCode> OnHotkeyPressed;

    private void Update()
    {
        bool isFocused = UnityEngine.Application.isFocused; // Checks if Unity is the active window
    }

    private void OnApplicationQuit()
    {
    }

    public void AddHotkey(KeyCode key)
    {
        // The list allows duplicates, so adding the same key twice stores it twice and raises
        // OnHotkeyAdded both times.
        registeredHotkeys.Add(key);
        UnityEngine.Debug.Log($"Registered hotkey {key} on macOS.");
        OnHotkeyAdded?.Invoke();
    }

    public void RemoveHotkey(KeyCode key)
    {
        if (registeredHotkeys.Contains(key))
        {
            // List.Remove drops only the first match, so a key added twice stays registered after
            // one removal.
            registeredHotkeys.Remove(key);
            UnityEngine.Debug.Log($"Unregistered hotkey {key} on macOS.");
            OnHotkeyRemoved?.Invoke();
        }
    }

    public void RegisterHotkey(KeyCode key)
    {
    }

    public void UnregisterHotkey(KeyCode key)
    {
    }

    public void UnregisterAllHotkeys()
    {
    }

    /// <summary>
    /// Handles the hotkey press event by executing the mapped functionality.
    /// </summary>
    /// <param name="key">The pressed hotkey.</param>
    private void HandleHotkeyPress(KeyCode key)
    {
        UnityEngine.Debug.Log($"Hotkey {key} functionality executed.");
        OnHotkeyPressed?.Invoke(key);
    }
}
