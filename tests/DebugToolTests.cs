using System.IO;
using System.Linq;
using Loyalty;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.UiKit;

namespace Program.Tests
{
    /// <summary>The components that run by themselves for the developer: the log file, screenshots, debug toggles and the benchmark panel.</summary>
    public class DebugToolTests : EngineTest
    {
        static void Press(params KeyCode[] keys)
        {
            foreach (var k in keys) Input.SetKey(k, true);
            EngineHost.Frame();
            foreach (var k in keys) Input.SetKey(k, false);
        }

        [Fact]
        public void LoggerScreenshotAndDebugKeys()
        {
            var tools = new GameObject("Tools");
            tools.AddComponent<CustomLogger>();
            tools.AddComponent<GameViewScreenshot>();
            var debug = new GameObject("DebugPanel");
            var console = new GameObject("InGameDebugConsole");
            console.SetActive(false);
            tools.AddComponent<DebugActivator>().targetToActive = debug;
            Wire(tools.AddComponent<DebugConsoleActivator>(), "_InGameDebugConsole", console);
            EngineHost.Frame();

            Debug.LogError("disk full");
            Press(KeyCode.P);
            EngineHost.RunFrames(2);
            var log = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "log.txt"));
            Assert.Contains("[Error] disk full\nStackTrace:", log);
            Assert.Single(Directory.GetFiles(Application.persistentDataPath, "screenshot_1920x1080_*.png"));

            Press(KeyCode.O, KeyCode.P, KeyCode.Alpha1);
            Assert.False(debug.activeSelf);
            Input.SetKey(KeyCode.LeftControl, true);
            Input.SetKey(KeyCode.D, true);
            Input.SetKey(KeyCode.B, true);
            Press(KeyCode.G);
            Assert.True(console.activeSelf);
        }

        static BenchmarkSlider Slider(string name, Transform parent, float min, float max)
        {
            var row = Node<BenchmarkSlider>(name, parent);
            row.slider = Node<Slider>("Slider", row.transform);
            row.slider.minValue = min;
            row.slider.maxValue = max;
            row.valueText = Node<TextMeshProUGUI>("Value", row.transform);
            return row;
        }

        /// <summary>The benchmark panel with its sliders, buttons and settings root, as its scene holds it.</summary>
        static BenchmarkingTest BenchmarkPanel()
        {
            var panel = Node<BenchmarkingTest>("Benchmark");
            panel.FPS = Slider("FPS", panel.transform, 15, 120);
            panel.Render = Slider("Render", panel.transform, 0.1f, 2);
            panel.Quality = Slider("Quality", panel.transform, 0, 5);
            panel.btnSave = Node<Button>("Save", panel.transform);
            panel.btnReset = Node<Button>("Reset", panel.transform);
            panel.btnLoad = Node<Button>("Load", panel.transform);
            panel.settingParent = Node("Settings", panel.transform);
            return panel;
        }

        [Fact]
        public void BenchmarkPanel_LoadsAppliesSavesAndTogglesDebugMode()
        {
            var urp = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
            GraphicsSettings.defaultRenderPipeline = urp;
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "settings.json"), "{\"FPS\":45,\"Render\":0.5,\"Quality\":1}");
            var panel = BenchmarkPanel();
            EngineHost.RunFrames(40);

            Assert.Equal(45, Application.targetFrameRate);
            Assert.Equal(0.5f, urp.renderScale);
            Assert.Equal("0.5", panel.Render.valueText.text);
            Assert.False(panel.settingParent.activeSelf);

            panel.FPS.slider.value = 30;
            Click(panel.btnSave);
            Assert.Contains("\"FPS\":30", File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "settings.json")));
            Press(KeyCode.O, KeyCode.P);
            Assert.True(panel.settingParent.activeSelf);
            Click(panel.btnReset);
            Assert.Equal(60, Application.targetFrameRate);
        }

        [Fact]
        public void BenchmarkPanel_LoadsTheSavedRenderScaleIntoTheSavedQualityLevelsPipeline()
        {
            var low = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
            var level = QualitySettings.GetQualityLevel();
            QualitySettings.SetQualityLevel(1);
            QualitySettings.renderPipeline = low;
            QualitySettings.SetQualityLevel(level);
            try
            {
                GraphicsSettings.defaultRenderPipeline = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
                File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "settings.json"), "{\"Render\":0.5,\"Quality\":1}");
                var panel = BenchmarkPanel();
                EngineHost.RunFrames(40);
                Assert.Equal(0.5f, low.renderScale);
            }
            finally
            {
                QualitySettings.SetQualityLevel(1);
                QualitySettings.renderPipeline = null;
                QualitySettings.SetQualityLevel(level);
            }
        }
    }
}
