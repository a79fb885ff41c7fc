// Stand-in for the Unity engine's webcam access: the cameras are those the host gives (UNITY_STUB_WEBCAMS, comma separated, or SetDevices), none by default; an authorization request is answered on the next frame.
using System;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        public string name { get; internal set; }
    }

    public sealed partial class WebCamTexture : Texture
    {
        private static string[] hostDevices;

        public static WebCamDevice[] devices => Array.ConvertAll(hostDevices ?? (Environment.GetEnvironmentVariable("UNITY_STUB_WEBCAMS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries), n => new WebCamDevice { name = n });

        /// <summary>Host API: the cameras that the machine has (null: those of UNITY_STUB_WEBCAMS).</summary>
        public static void SetDevices(params string[] names) => hostDevices = names;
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
