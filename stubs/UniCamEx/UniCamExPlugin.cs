// Stand-in for UniCamEx (the macOS virtual-camera plug-in): no camera driver here; it holds whether the camera is installed.
using UnityEngine;

namespace UniCamEx
{
    public static class UniCamExPlugin
    {
        private static bool installed;

        /// <summary>Whether Install was called more recently than Uninstall.</summary>
        public static bool IsVirtualCameraInstalled() => installed;

        public static void Install()
        {
            installed = true;
            Debug.Log("[UniCamEx] virtual camera installed (no driver on this host)");
        }

        public static void Uninstall()
        {
            installed = false;
            Debug.Log("[UniCamEx] virtual camera uninstalled");
        }
    }
}
