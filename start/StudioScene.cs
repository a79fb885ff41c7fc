using System.Linq;
using DG.Tweening;
using Loyalty;
using Reown.AppKit.Unity;
using SolriBex.Studio;
using TMPro;
using Tracking4All;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// The studio's scene: the dojo's (its renderer, which builds the chosen avatar, and the EnvironmentManager), the
    /// StudioManager root with its managers and the avatar's place, the UI with StudioManagerUI and its menus as children
    /// (their widgets blank), the version banner and the wallet service's object.
    /// </summary>
    public static class StudioScene
    {
        /// <summary>The menus that StudioManagerUI looks up among its children; the login menu sits in the boarding menu.</summary>
        static readonly System.Type[] menus =
        {
            typeof(UIAvatarMenu), typeof(UIBackgroundMenu), typeof(UIColorPickerMenu), typeof(UIFaceTrackingMenu),
            typeof(UIPermissionMenu), typeof(UILoadingScreen), typeof(UIQuickAnimationMenu), typeof(UITutorialMenu), typeof(UIAppMenu),
            typeof(UIUpdater), typeof(UISplash), typeof(UISettingsMenu), typeof(UINoBytes), typeof(UIVirtualCameraPopup),
            typeof(UIManualUpdate), typeof(UISpoutMenu), typeof(UIReCallibrateMenu), typeof(UIRotateMenu), typeof(UISmoothingConfigMenu),
            typeof(UIReportMenu),
        };

        static readonly System.Type[] managers =
        {
            typeof(BoardingManager), typeof(Web3Manager), typeof(AvatarSelectionManager), typeof(BackgroundManager), typeof(ColorPickerManager),
            typeof(VirtualCameraManager), typeof(SettingsManager), typeof(PermissionManager), typeof(ReportManager), typeof(SpoutManager),
        };

        [Scene("studio")]
        public static void Build(Settings settings)
        {
            DojoScene.Build(settings);
            var environments = Object.FindObjectOfType<SolriBex.EnvironmentManagement.EnvironmentManager>(true);
            SceneKit.Node<SimpleSmooth>("SimpleSmooth", Object.FindObjectOfType<PoseSolution>(true).transform);
            SceneKit.Node<AppKit>("AppKit");

            var root = SceneKit.Node("Studio");
            root.SetActive(false);
            var studio = root.AddComponent<StudioManager>();
            SceneKit.Wire(studio, "environmentName", settings.Environments.Keys.First());
            SceneKit.Wire(studio, "environmentManager", environments);
            foreach (var type in managers)
            {
                var manager = SceneKit.Node(type.Name, root.transform).AddComponent(type);
                SceneKit.Wire(studio, char.ToLowerInvariant(type.Name[0]) + type.Name.Substring(1), manager);
            }
            SceneKit.Wire(root.GetComponentInChildren<ReportManager>(true), "subject", "Bug report");
            SceneKit.Wire(root.GetComponentInChildren<VirtualCameraManager>(true), "captureMacFeature", ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.ScriptableRendererFeature>());
            var avatar = SceneKit.Node("Avatar", root.transform);
            avatar.AddComponent<PosePuppet>();
            SceneKit.Wire(studio, "avatarRoot", avatar.transform);
            SceneKit.Wire(studio, "dojoManager", Object.FindObjectOfType<SolriBex.Dojo.DojoManager>(true));

            var ui = SceneKit.Node("UI", null, true);
            ui.SetActive(false);
            ui.AddComponent<Canvas>();
            ui.AddComponent<CanvasScaler>();
            var studioUI = SceneKit.Node<StudioManagerUI>(nameof(StudioManagerUI), ui.transform);
            studioUI.gameObject.AddComponent<CanvasGroup>();
            SceneKit.Wire(studio, "ui", studioUI);
            foreach (var menu in menus) SceneKit.Node(menu.Name, studioUI.transform).AddComponent(menu);
            var boarding = SceneKit.Node<UIBoardingMenu>(nameof(UIBoardingMenu), studioUI.transform);
            var login = SceneKit.Node<UILoginMenu>(nameof(UILoginMenu), boarding.transform);
            SceneKit.Wire(boarding, "loginMenu", login);
            SceneKit.Wire(login, "resendTimer", 30f);
            var digits = SceneKit.Node<UIInputGroup>("otpInputGroup", login.transform);
            SceneKit.Wire(login, "otpInputGroup", digits);
            SceneKit.Wire(digits, "inputOtps", Enumerable.Range(1, 6).Select(i => SceneKit.Node<UIInputOTP>("Digit" + i, digits.transform)).ToArray());

            var app = studioUI.GetComponentInChildren<UIAppMenu>(true);
            SceneKit.Wire(app, "uiSettingsMenu", studioUI.GetComponentInChildren<UISettingsMenu>(true));
            SceneKit.Wire(app, "uiReportMenu", studioUI.GetComponentInChildren<UIReportMenu>(true));
            var picker = studioUI.GetComponentInChildren<UIColorPickerMenu>(true);
            var flexible = SceneKit.Node<FlexibleColorPicker>("flexibleColorPicker", picker.transform);
            SceneKit.Wire(picker, "flexibleColorPicker", flexible);
            var mode = SceneKit.Node<TMP_Dropdown>("dropdownMode", picker.transform);
            mode.AddOptions(new System.Collections.Generic.List<string> { "HEX", "RGBA", "HSLA" });
            SceneKit.Wire(picker, "dropdownMode", mode);
            var pickerManager = root.GetComponentInChildren<ColorPickerManager>(true);
            SceneKit.Wire(pickerManager, "colorPicker", flexible);
            SceneKit.Wire(pickerManager, "colorPickerMenu", picker);

            var splash = studioUI.GetComponentInChildren<UISplash>(true);
            var logo = SceneKit.Node<DOTweenAnimation>("Logo", splash.transform);
            var logoGroup = logo.gameObject.AddComponent<CanvasGroup>();
            logoGroup.alpha = 0f;
            logo.animationType = DOTweenAnimationType.Fade;
            logo.target = logoGroup;
            logo.endValueFloat = 1f;
            logo.duration = 1f;
            SceneKit.Wire(splash, "tweenAnimation", logo);

            SceneKit.Wire(studioUI.GetComponentInChildren<UIAvatarMenu>(true), "avatarDetailPrefab", Row<UIAvatarDetail>("UIAvatarDetail"));
            var backgrounds = studioUI.GetComponentInChildren<UIBackgroundMenu>(true);
            SceneKit.Wire(backgrounds, "backgroundDetailPrefab", Row<UIBackgroundDetail>("UIBackgroundDetail"));
            SceneKit.Wire(backgrounds, "colorDetailPrefab", Row<UIColorDetail>("UIColorDetail"));
            var report = studioUI.GetComponentInChildren<UIReportMenu>(true);
            var contacts = new System.Collections.Generic.List<string> { "Email", "Discord", "Telegram" };
            SceneKit.Wire(report, "options", contacts);
            var contact = SceneKit.Node<TMP_Dropdown>("contactDropdown", report.transform);
            contact.captionText = SceneKit.Node<TextMeshProUGUI>("Caption", contact.transform);
            contact.AddOptions(contacts);
            SceneKit.Wire(report, "contactDropdown", contact);

            var rotate = SceneKit.Node<Slider>("sliderRotate", studioUI.GetComponentInChildren<UIRotateMenu>(true).transform);
            rotate.minValue = -180f;
            rotate.maxValue = 180f;
            SceneKit.Wire(studioUI.GetComponentInChildren<UIRotateMenu>(true), "sliderRotate", rotate);

            var smoothing = studioUI.GetComponentInChildren<UISmoothingConfigMenu>(true);
            foreach (var part in new[] { "face", "body", "hand", "finger" })
            {
                SceneKit.Wire(smoothing, part + "SmoothHighValue", 0.8f);
                SceneKit.Wire(smoothing, part + "SmoothLowValue", 0.3f);
            }
            var learnMore = SceneKit.Node<TextMeshProUGUI>("label", login.transform);
            SceneKit.Wire(learnMore.gameObject.AddComponent<UITextLinkHandler>(), "useLinkInText", true);
            SceneKit.Wire(login, "label", learnMore);
            var reportButton = SceneKit.Node<Button>("reportButton", app.transform);
            SceneKit.Wire(app, "reportButton", reportButton);
            reportButton.gameObject.AddComponent<UITooltip>().targetTooltip = SceneKit.Node("Tooltip", reportButton.transform);

            var banner = SceneKit.Node<UIVersionBanner>(nameof(UIVersionBanner), ui.transform);
            SceneKit.Wire(banner, "speed", 100f);
            SceneKit.Node<UIBanner>(nameof(UIBanner), ui.transform);
            SceneKit.Wire(ui.GetComponentInChildren<UIBanner>(true), "bannerId", "Welcome");

            SceneKit.Fill(ui);
            SceneKit.Fill(root);
            // Nothing initialises the report menu: the scene holds it hidden.
            var reportGroup = (CanvasGroup)SceneKit.Read(report, "canvasGroup");
            reportGroup.alpha = 0f;
            reportGroup.interactable = reportGroup.blocksRaycasts = false;
            var permissions = studioUI.GetComponentInChildren<UIPermissionMenu>(true);
            foreach (var check in new[] { "checkCamera", "checkAccess" }) ((GameObject)SceneKit.Read(permissions, check)).SetActive(false);
            // The loading-asset panel shows from a pick until the character is ready.
            ((GameObject)SceneKit.Read(studioUI, "panelLoadingAsset")).SetActive(false);
            ui.SetActive(true);
            root.SetActive(true);
        }

        /// <summary>A list row's prefab: the component, its select button named BtnSelect, its highlight off, the rest blank.</summary>
        static T Row<T>(string name) where T : MonoBehaviour
        {
            var go = SceneKit.Node(name, null, true);
            go.SetActive(false);
            var row = go.AddComponent<T>();
            SceneKit.Wire(row, "btnSelect", SceneKit.Node<Button>("BtnSelect", go.transform, true));
            SceneKit.Fill(row);
            ((Transform)SceneKit.Read(row, "highlight")).gameObject.SetActive(false);
            return EngineHost.Prefab(go).GetComponent<T>();
        }
    }
}
