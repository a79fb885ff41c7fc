using UnityEngine;

/// <summary>
/// Reports whether the virtual camera filter is registered. The flag starts false and nothing shown
/// sets it.
/// </summary>
public static class DllChecker
{
    private static bool _dllRegistered;
    private const string DLL_NAME_32 = "UnityCaptureFilter32bit.dll";
    private const string DLL_NAME_64 = "UnityCaptureFilter64bit.dll";

    /// <summary>
    /// Runs before scene load on each play session.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void Initialize()
    {
    }

    /// <summary>
    /// Checks if the Virtual Cam DLL is already registered.
    /// </summary>
    /// <returns>True if registered, otherwise false.</returns>
    public static bool IsDllRegistered()
    {
        return _dllRegistered;
    }
}
