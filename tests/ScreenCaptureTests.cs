using UnityEngine;
using VelreLin.Runtime.Utility.UI;
using Xunit;

namespace Program.Tests
{
    public class ScreenCaptureTests : EngineTest
    {
        [Fact]
        public void CaptureAsync_HandsBackATextureOfTheRectsSize()
        {
            // A screen-space overlay canvas spans the screen, as the engine lays it out.
            var canvasObject = new GameObject("Canvas", typeof(RectTransform));
            canvasObject.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            var canvasRect = (RectTransform)canvasObject.transform;
            canvasRect.sizeDelta = new Vector2(Screen.width, Screen.height);
            canvasRect.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            var panel = new GameObject("Preview", typeof(RectTransform)).GetComponent<RectTransform>();
            panel.SetParent(canvasRect, false);
            panel.sizeDelta = new Vector2(320, 180);
            panel.anchoredPosition = new Vector2(100, 50);

            var capturer = new GameObject("Recorder").AddComponent<RectTransformToTexture2D>();
            Texture2D captured = null;
            capturer.CaptureAsync(panel, t => captured = t);
            Assert.Null(captured);
            EngineHost.RunFrames(1);

            Assert.NotNull(captured);
            Assert.Equal(320, captured.width);
            Assert.Equal(180, captured.height);
            Assert.Equal(TextureFormat.RGB24, captured.format);
        }
    }
}
