// Stand-in for UniCamEx (the macOS virtual-camera plug-in): no camera driver here; it holds whether the camera is installed.
using UnityEngine;

namespace UniCamEx
{
    public static class UniCamExPlugin
    {
        /// <summary>Whether Install was called more recently than Uninstall.</summary>
        public static bool IsInstalled { get; private set; }

        public static void Install()
        {
            IsInstalled = true;
            Debug.Log("[UniCamEx] virtual camera installed (no driver on this host)");
        }

        public static void Uninstall()
        {
            IsInstalled = false;
            Debug.Log("[UniCamEx] virtual camera uninstalled");
        }
    }
}
