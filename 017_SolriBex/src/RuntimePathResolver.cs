/*
 * Supplies the fixed platform folder name used in bucket paths and URL matching.
 */
using UnityEngine;

public static class RuntimePathResolver
{
    public static string GetPlatformFolderForRuntime()
    {
        return "StandaloneOSX";
    }
}
