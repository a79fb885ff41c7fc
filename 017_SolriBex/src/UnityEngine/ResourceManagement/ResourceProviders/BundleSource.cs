using System;

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    /// <summary>
    /// Flags combine, so Local | Cache is 3; None is 0 and must be tested by equality, not HasFlag.
    /// </summary>
    [Flags]
    internal enum BundleSource
    {
        None = 0,
        Local = 1,
        Cache = 2,
        Download = 4
    }
}
