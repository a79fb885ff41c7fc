using SolriBex;
using SolriBex.AILivestream;
using SolriBex.Dojo;
using SolriBex.EnvironmentManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The desktop app: the dojo's scene with DesktopAppManager (test mode, its token and the YouTube reader's key from the
    /// settings file's values DESKTOP_AUTH_TOKEN and YOUTUBE_API_KEY) and DesktopAppUIManager's video id field and Start button.
    /// </summary>
    public static class DesktopScene
    {
        [Scene("desktop")]
        public static void Build(Settings settings)
        {
            DojoScene.Build(settings);
            var ui = SceneKit.Find("UI").transform;
            var panel = SceneKit.Node("DesktopAppUIManager", ui, true);
            panel.SetActive(false);
            var uiManager = panel.AddComponent<DesktopAppUIManager>();
            var field = SceneKit.Node<TMP_InputField>("videoIdInputField", panel.transform, true);
            field.textComponent = SceneKit.Node<TextMeshProUGUI>("Text", field.transform, true);
            SceneKit.Wire(uiManager, "videoIdInputField", field);
            SceneKit.Wire(uiManager, "startButton", SceneKit.Node<Button>("startButton", panel.transform, true));

            var root = SceneKit.Node("DesktopApp");
            root.SetActive(false);
            var app = root.AddComponent<DesktopAppManager>();
            var reader = SceneKit.Node<YouTubeLiveChatReader>("YouTubeLiveChatReader", root.transform);
            SceneKit.Wire(reader, "apiKey", settings.Value("YOUTUBE_API_KEY") ?? "");
            SceneKit.Wire(app, "liveChat", reader);
            SceneKit.Wire(app, "uiManager", uiManager);
            SceneKit.Wire(app, "TestMode", true);
            SceneKit.Wire(app, "authToken", settings.Value("DESKTOP_AUTH_TOKEN") ?? "");
            SceneKit.Wire(app, "demoWebsocketManager", Object.FindObjectOfType<DojoManager>(true));
            SceneKit.Wire(app, "config", SceneKit.Read(Object.FindObjectOfType<EnvironmentManager>(true), "defaultEnvironment"));
            panel.SetActive(true);
            root.SetActive(true);
        }
    }
}
