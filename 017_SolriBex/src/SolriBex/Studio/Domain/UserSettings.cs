/*
 * Serializable user preferences covering tracking and camera toggles, smoothness, the last avatar
 * ID and the target frame rate, with face and eye-lip tracking on by default.
 */
using System;

namespace SolriBex.Studio.Domain
{
    [Serializable]
    public class UserSettings
    {
        public bool BodyMotionActive { get; set; }

        public bool HandTrackingActive { get; set; }

        public bool FaceTrackingActive { get; set; } = true;

        public bool EyesAndLipsTrackingActive { get; set; } = true;
        
        public bool VirtualCameraActive { get; set; }

        public bool HighSmoothness { get; set; }

        public string LastAvatarID { get; set; } = "";

        public int TargetFPS { get; set; } = 60;
    }
}
