/*
 * Reads orientation from the screen's pixel size. A square screen counts as Portrait in
 * GetCameraOrientation, yet IsLandscape and IsPortrait both return false for it.
 */
using UnityEngine;

namespace SolriBex.Utilities
{
    public static class ScreenUtils
    {
        public static CameraOrientation GetCameraOrientation()
        {
            return Screen.width > Screen.height ? CameraOrientation.Landscape : CameraOrientation.Portrait;
        }

        public static Vector2 GetScreenSize()
        {
            return new Vector2(Screen.width, Screen.height);
        }
        
        public static bool IsLandscape()
        {
            return Screen.width > Screen.height;
        }

        public static bool IsPortrait()
        {
            return Screen.height > Screen.width;
        }
    }
}
