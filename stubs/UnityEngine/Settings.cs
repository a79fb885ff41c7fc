// Stand-in for the Unity engine's settings and device queries: QualitySettings, SystemInfo, Cursor, GUIUtility's clipboard, Gizmos, ScreenCapture (blank images); values are held, nothing is drawn.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static partial class QualitySettings
    {
        private static readonly string[] levelNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static readonly Rendering.RenderPipelineAsset[] pipelines = new Rendering.RenderPipelineAsset[levelNames.Length];
        private static int level = levelNames.Length - 1;

        public static string[] names => (string[])levelNames.Clone();
        public static int vSyncCount { get; set; } = 1;

        /// <summary>The current level's pipeline (none unless set).</summary>
        public static Rendering.RenderPipelineAsset renderPipeline
        {
            get => pipelines[level];
            set => pipelines[level] = value;
        }

        public static int GetQualityLevel() => level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            if (index < 0 || index >= levelNames.Length) return;
            level = index;
        }
    }

    public static partial class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
        public static string graphicsDeviceName => "Null Device";
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static partial class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public partial class GUIUtility
    {
        /// <summary>The clipboard: holds the text put on it.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static partial class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>Screenshots of a renderer that draws nothing: a blank image of the screen's size, written in the frame's end.</summary>
    public static partial class ScreenCapture
    {
        public static void CaptureScreenshot(string filename, int superSize)
        {
            int factor = Math.Max(1, superSize);
            void Write()
            {
                EngineHost.OnFrame -= Write;
                var tex = new Texture2D(Screen.width * factor, Screen.height * factor, TextureFormat.RGBA32, false);
                System.IO.File.WriteAllBytes(filename, tex.EncodeToPNG());
            }
            EngineHost.OnFrame += Write;
        }
    }

    /// <summary>Runs the project's callbacks that the stand-ins raise from the player loop: an exception is logged, as the engine does.</summary>
    internal static class EngineCallbacks
    {
        internal static void Run(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                Debug.LogException(e);
                if (EngineHost.ThrowExceptions) throw;
            }
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public class MissingReferenceException : SystemException
    {
        public MissingReferenceException(string message) : base(message) { }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        private readonly string userMessage;

        public AssertionException(string message, string userMessage) : base(message) { this.userMessage = userMessage; }

        public override string Message => userMessage == null ? base.Message : base.Message + "\n" + userMessage;
    }
}
