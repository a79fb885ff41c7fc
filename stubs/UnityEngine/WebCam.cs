// Stand-in for the Unity engine's webcam access: a machine with no cameras (WebCamTexture.devices is empty); an authorization request is answered on the next frame.
using System;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        public string name { get; internal set; }
    }

    public sealed partial class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices => new WebCamDevice[0];
    }

    [Flags]
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public static partial class Application
    {
        private static UserAuthorization granted;

        public static bool HasUserAuthorization(UserAuthorization mode) => (granted & mode) == mode;

        /// <summary>The user's answer (allow) arrives on the next frame, when the operation completes.</summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            var op = new AuthorizationRequest();
            void Answer()
            {
                EngineHost.OnFrame -= Answer;
                granted |= mode;
                op.Finish();
            }
            EngineHost.OnFrame += Answer;
            return op;
        }

        private sealed class AuthorizationRequest : AsyncOperation
        {
            internal void Finish() { isDone = true; RaiseCompleted(); }
        }
    }
}
