/*
 * Gathers the studio's UI submenus under one component, passes their events outward as its own
 * public actions, and offers show, hide and refresh calls that forward to the matching submenu.
 * Initialization must run first: it finds each submenu among the children, attaches the forwarding
 * handlers, initializes the submenus and sets which ones start visible. A shared click-away layer
 * blocks raycasts while the avatar or background menu is open, so a click outside them closes
 * both. CheckHideClickAway releases that layer once both menus report hidden. After the splash, an
 * update check decides whether the manual-update menu appears or OnSplashComplete is raised.
 */
using SolriBex.Studio;
using SolriBex.Studio.Domain;
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using VelreLin.Tool.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace SolriBex.Studio
{
    [DefaultExecutionOrder(10)]
    public class StudioManagerUI : MonoBehaviour
    {
        /// <summary>
        /// Debug buttons: Initialization hides the install and uninstall ones, while the
        /// accessibility one stays as it is and raises OnAccessibilityRequested.
        /// </summary>
        [SerializeField] private Button debugInstallBatButton;
        [SerializeField] private Button debugUninstallBatButton;
        [SerializeField] private Button debugAccessibilityButton;
        /// <summary>
        /// Panel switched by ShowLoadingAsset and HideLoadingAsset, apart from the loading-screen
        /// submenu driven by ShowLoading and HideLoading.
        /// </summary>
        [SerializeField] private GameObject panelLoadingAsset;

        /// <summary>
        /// Full-area button behind the avatar and background menus; a click on it closes both
        /// menus.
        /// </summary>
        [SerializeField] private Button clickAwayButton;

        /// <summary>
        /// Canvas group on the click-away button's parent. blocksRaycasts is true while either menu
        /// is open, so stray clicks reach the button; it is false otherwise, so clicks pass through
        /// to the studio.
        /// </summary>
        private CanvasGroup _clickAwayCanvasGroup;

        #region EVENTS

        /// <summary>
        /// Outward events, each raised from a handler that Initialization attaches to a submenu
        /// event or button. The handlers read these fields when they run, so listeners added after
        /// Initialization still receive them.
        /// </summary>
        public Action OnConnectWallet;
        public Action OnLogout;
        public Action OnDisconnectWallet;
        public Action OnSignWallet;

        /// <summary>
        /// The bool is the boarding menu's resent flag, passed through unchanged.
        /// </summary>
        public Action<OTPRequest, bool> OnSendOTP;
        public Action<VerifyOTPRequest> OnVerifyOTP;

        public Action OnOpenAvatarMenu;
        public Action<int> OnAvatarSelected;
        public Action OnBuy;

        public Action OnOpenBackgroundMenu;
        public Action OnUploadImage;
        public Action<bool> OnColorPick;

        public Action<int, string> OnBackgroundTabChanged;
        public Action<int> OnBackgroundPresetSelected;
        public Action<int> OnUploadedBackgroundSelected;
        public Action<int> OnColorPresetSelected;
        public Action<int> OnRecentColorSelected;
        public Action<Color> OnColorSelected;
        public Action OnAccessibilityRequested;
        public Action OnColorPickerClosed;

        public Action OnCameraRequested;
        public Action OnRequestAccessibility;

        public Action<bool> OnMenuShown;
        public Action<bool> OnFaceTrackingToggled;
        public Action<bool> OnEyesLipsTrackingToggled;
        public Action<bool> OnHandTrackingToggled;
        public Action<bool> OnVirtualCameraToggled;
        public Action<bool> OnIdleAnimationToggled;
        public Action<bool> OnHighSmoothnessToggled;
        public Action<int> OnTargetFPSChanged;
        public Action<int> OnAnimationSelected;

        public Action<int> OnCameraChanged;

        public Action OnActivateVirtualCamera;
        public Action OnDeactivateVirtualCamera;
        public Action OnReActivateVirtualCamera;

        public Action OnInstallVirtualCamera;
        public Action<bool> OnToggleActivateSpout;

        public Action OnTryAnotherWallet;
        public Action OnDisconnect;

        public Action OnSplashComplete;

        public Action OnRestartApp;

        public Action<float> OnRotate;
        public Action OnResetPosition; 

        public Action<ReportData> OnReportSubmitted;

		#endregion

		#region REF

		/// <summary>
		/// Private and only ever hidden, through HideHintWidget.
		/// </summary>
		[SerializeField]
        private GameObject hintWidget;
        [SerializeField]
        private TextMeshProUGUI appVersion;

        /// <summary>
        /// Submenu references, all null until Initialization looks them up among this object's
        /// children.
        /// </summary>
        UIAvatarMenu uiAvatarMenu;
        UIBackgroundMenu uiBackgroundMenu;
        UIBoardingMenu uiBoardingMenu;
        UIColorPickerMenu uiColorPickerMenu;
        UIFaceTrackingMenu uiFaceTrackingMenu;
        UIPermissionMenu uiPermissionMenu;
        UINoBytes uiNoBytes;
        UILoadingScreen uiLoadingScreen;
        UIQuickAnimationMenu uiQuickAnimationMenu;
        UISettingsMenu uiSettingsMenu;
        UITutorialMenu uiTutorialMenu;
        UIAppMenu uiAppMenu;
        UIUpdater uiUpdater;
        UISplash uiSplash;
        UIVirtualCameraPopup uiVirtualCameraPopup;
        UILoginMenu uiLoginMenu;
        UIManualUpdate uiManualUpdate;
        UISpoutMenu uiSpoutMenu;
        UIReCallibrateMenu uiRecallibrateMenu;
        UIRotateMenu uiRotateMenu;
        UISmoothingConfigMenu uiSmoothingConfigMenu;
        UIReportMenu uiReportMenu;
		#endregion

		/// <summary>
		/// Must run before the other members are used, since they reach submenus through fields
		/// that only this method fills.
		/// </summary>
		public void Initialization()
		{
            // Passing true includes inactive children, so menus that start hidden in the scene are
            // still found.
            uiAvatarMenu = GetComponentInChildren<UIAvatarMenu>(true);
            uiBackgroundMenu = GetComponentInChildren<UIBackgroundMenu>(true);
            uiBoardingMenu = GetComponentInChildren<UIBoardingMenu>(true);
            uiColorPickerMenu = GetComponentInChildren<UIColorPickerMenu>(true);
            uiFaceTrackingMenu = GetComponentInChildren<UIFaceTrackingMenu>(true);
            uiPermissionMenu = GetComponentInChildren<UIPermissionMenu>(true);
            uiLoadingScreen = GetComponentInChildren<UILoadingScreen>(true);
            uiQuickAnimationMenu = GetComponentInChildren<UIQuickAnimationMenu>(true);
            uiTutorialMenu = GetComponentInChildren<UITutorialMenu>(true);
            uiAppMenu = GetComponentInChildren<UIAppMenu>(true);
            uiUpdater = GetComponentInChildren<UIUpdater>(true);
            uiSplash = GetComponentInChildren<UISplash>(true);
            uiSettingsMenu = GetComponentInChildren<UISettingsMenu>(true);
            uiNoBytes = GetComponentInChildren<UINoBytes>(true);
            uiVirtualCameraPopup = GetComponentInChildren<UIVirtualCameraPopup>(true);
            uiLoginMenu = GetComponentInChildren<UILoginMenu>(true);
            uiManualUpdate = GetComponentInChildren<UIManualUpdate>(true);
            uiSpoutMenu = GetComponentInChildren<UISpoutMenu>(true);
            uiRecallibrateMenu = GetComponentInChildren<UIReCallibrateMenu>(true);
            uiRotateMenu = GetComponentInChildren<UIRotateMenu>(true);
            uiSmoothingConfigMenu = GetComponentInChildren<UISmoothingConfigMenu>(true);
            uiReportMenu = GetComponentInChildren<UIReportMenu>(true);

            debugInstallBatButton.gameObject.SetActive(false);
            debugUninstallBatButton.gameObject.SetActive(false);

            // The canvas group sits on the button's parent, not on the button. Raycasts start off,
            // so the layer lets clicks through until a menu opens.
            _clickAwayCanvasGroup = clickAwayButton.transform.parent.GetComponent<CanvasGroup>();
            _clickAwayCanvasGroup.blocksRaycasts = false;

            // One click on the layer hides both menus, whichever of them is open.
            clickAwayButton.onClick.AddListener(() =>
            {
                uiBackgroundMenu.HideBackgroundMenu();
                uiAvatarMenu.HideAvatarMenu();
            });

            debugAccessibilityButton.onClick.AddListener(() =>
            {
                OnAccessibilityRequested?.Invoke();
            });

            // Each handler only relays the submenu event to the matching public action on this
            // class.
            uiBoardingMenu.OnConnectWallet += () => { OnConnectWallet?.Invoke(); };
            uiBoardingMenu.OnLogout += () => { OnLogout?.Invoke(); };
            uiBoardingMenu.OnDisconnectWallet += () => { OnDisconnectWallet?.Invoke(); };
            uiBoardingMenu.OnSignWallet += () => { OnSignWallet?.Invoke(); };
            uiBoardingMenu.OnSendOTP += (otpRequest, resent) => { OnSendOTP?.Invoke(otpRequest, resent); };
            uiBoardingMenu.OnVerifyOTP += (verifyOTPRequest) => { OnVerifyOTP?.Invoke(verifyOTPRequest); };

            // Opening either menu turns the layer on. Closing one turns it off only when both are
            // hidden, through CheckHideClickAway.
            uiAvatarMenu.OnOpen += () =>
            {
                OnOpenAvatarMenu?.Invoke();
                _clickAwayCanvasGroup.blocksRaycasts = true;
            };
            uiAvatarMenu.OnClose += () =>
            {
                CheckHideClickAway();
            };
            uiAvatarMenu.OnBuy += () => { OnBuy?.Invoke(); };

            uiAvatarMenu.OnAvatarSelected += (int index) => { OnAvatarSelected?.Invoke(index); };
            uiBackgroundMenu.OnMenuChanged += (index, tabName) => { OnBackgroundTabChanged?.Invoke(index, tabName); };
            uiBackgroundMenu.OnBackgroundPresetSelected += (index)  =>  { OnBackgroundPresetSelected?.Invoke(index); };
            uiBackgroundMenu.OnUploadedBackgroundSelected += (index)  =>  { OnUploadedBackgroundSelected?.Invoke(index); };
            uiBackgroundMenu.OnColorPresetSelected += (index)  =>  { OnColorPresetSelected?.Invoke(index); };
            uiBackgroundMenu.OnRecentColorSelected += (index)  =>  { OnRecentColorSelected?.Invoke(index); };
            uiBackgroundMenu.OnUploadImage += () => { OnUploadImage?.Invoke(); };
            uiBackgroundMenu.OnColorPick += (isActive) => { OnColorPick?.Invoke(isActive); };

            uiColorPickerMenu.OnClose += () =>
            {
                OnColorPickerClosed?.Invoke();
            };

            uiBackgroundMenu.OnOpen += () =>
            {
                OnOpenBackgroundMenu?.Invoke();
                _clickAwayCanvasGroup.blocksRaycasts = true;
            };
            uiBackgroundMenu.OnClose += () =>
            {
                CheckHideClickAway();
            };
            uiColorPickerMenu.OnColorSelected += (color) => { OnColorSelected?.Invoke(color); };

            uiPermissionMenu.OnRequestCamera += () => { OnCameraRequested?.Invoke(); };
            uiPermissionMenu.OnRequestAccess += () => { OnRequestAccessibility?.Invoke(); };
            uiPermissionMenu.OnRestartApp += () =>
            {
                OnRestartApp?.Invoke();
            };
            uiSettingsMenu.OnMenuShown += (isShown) => { OnMenuShown?.Invoke(isShown); };
            uiSettingsMenu.OnFaceTrackingToggled += (val) => { OnFaceTrackingToggled?.Invoke(val); };
            uiSettingsMenu.OnEyeLipsTrackingToggled += (val) => { OnEyesLipsTrackingToggled?.Invoke(val); };
            // While hand tracking is on, the settings animation list is made non-interactive. It
            // becomes interactive again when tracking is switched off.
            uiSettingsMenu.OnHandTrackingToggled += (val) =>
            {
                OnHandTrackingToggled?.Invoke(val);
                uiSettingsMenu.SetInteractibleAnimList(!val);
            };
            uiSettingsMenu.OnIdleAnimationToggled += (val) => { 
                OnIdleAnimationToggled?.Invoke(val); 
            };
            uiSettingsMenu.OnTargetFPSChanged += (val) => { OnTargetFPSChanged?.Invoke(val); };
            uiSettingsMenu.OnVirtualCameraToggled += (val) => { OnVirtualCameraToggled?.Invoke(val); };
            uiSettingsMenu.OnAnimationSelected += (index) => { OnAnimationSelected?.Invoke(index); };
            // The smoothing config menu is updated before the event goes out, so listeners find it
            // already matching the new value.
            uiSettingsMenu.OnHighSmoothingToggled += (val) => { 
                uiSmoothingConfigMenu.SetSmoothingValue(val);
                OnHighSmoothnessToggled?.Invoke(val); 
            };
            uiFaceTrackingMenu.OnCameraChanged += (val) => { OnCameraChanged?.Invoke(val); };
            uiFaceTrackingMenu.OnActivateVirtualCamera += () => { OnActivateVirtualCamera?.Invoke(); };
            uiFaceTrackingMenu.OnDeactivateVirtualCamera += () => { OnDeactivateVirtualCamera?.Invoke(); };
            uiFaceTrackingMenu.OnReActivateVirtualCamera += () => { OnReActivateVirtualCamera?.Invoke(); };
            uiVirtualCameraPopup.OnInstallVirtualCamera += () => { OnInstallVirtualCamera?.Invoke(); };

            uiReportMenu.OnReportSubmitted += (reportData) => { OnReportSubmitted?.Invoke(reportData); };

            // Async handler. If the updater reports a newer release, the manual-update menu is
            // shown and OnSplashComplete is not raised, so startup does not continue from the
            // splash.
            uiSplash.OnSplashComplete += async () =>
            {
                if (await uiUpdater.CheckForLatestRelease())
                {
                    uiManualUpdate?.ShowMenu();
                }
                else
                {
                    OnSplashComplete?.Invoke();
                }
            };

            uiSpoutMenu.OnToggleActivateSpout += (val) => { OnToggleActivateSpout?.Invoke(val); };

            uiNoBytes.OnTryAnotherWallet += () => { OnTryAnotherWallet?.Invoke(); };
            uiNoBytes.OnDisconnect += () => { OnDisconnect?.Invoke(); };
            uiRotateMenu.OnRotate += (val) => { OnRotate?.Invoke(val); };
            uiRotateMenu.OnReset += () => { OnResetPosition?.Invoke(); };

            // All forwarding handlers are attached above before any submenu's Initialize runs, so
            // events raised during initialization are already passed on.
            uiAvatarMenu?.Initialize();
            uiBackgroundMenu?.Initialize();
            uiBoardingMenu?.Initialize();
            uiColorPickerMenu?.Initialize();
            uiFaceTrackingMenu?.Initialize();
            uiPermissionMenu?.Initialize();
            uiQuickAnimationMenu?.Initialize();
            uiTutorialMenu?.Initialize();
            uiAppMenu?.Initialize();
            uiUpdater?.Initialize();
            uiSplash?.Initialize();
            uiSettingsMenu?.Initialize();
            uiNoBytes?.Initialize();
            uiVirtualCameraPopup?.Initialize();
            uiManualUpdate?.Initialize();
            uiSpoutMenu?.Initialize();
            uiRecallibrateMenu?.Initialize();
            uiSmoothingConfigMenu?.Initialize();
            uiSettingsMenu?.Initialize();
            uiLoadingScreen?.Initialize();

            // Starting state: loading screen, avatar, background, colour picker and no-bytes
            // panels hidden, and splash shown. The splash's completion handler then drives the
            // next step.
            uiLoadingScreen?.HideLoading();

            uiAvatarMenu?.HideAvatarMenu();
            uiBackgroundMenu?.HideBackgroundMenu();
            uiSplash?.ShowMenu();
            uiColorPickerMenu?.HideMenu();
            uiNoBytes?.HideMenu();

            appVersion.text = "app version: 2.0.9.8.Livestream"; 
        }

        public void RefreshAnimationList(List<WeightedClipTransition> clipTransitions)
        {
            uiSettingsMenu.RefreshAnimationList(clipTransitions);
        }

        public void RefreshSettings(UserSettings settings)
        {
            uiSettingsMenu.RefreshSettings(settings);
		}

        /// <summary>
        /// This overload takes the whole settings object, unlike the bool form used by the
        /// hand-tracking handler in Initialization.
        /// </summary>
        public void SetInteractibleAnimationList(UserSettings settings){
            uiSettingsMenu.SetInteractibleAnimList(settings);
        }

        public void HideSettings(){
            uiSettingsMenu.HideMenu();
        }

        public void HideHintWidget()
        {
            hintWidget.SetActive(false);
        }

        public void ShowPermission()
        {
            uiPermissionMenu.ShowMenu();
        }

        public void HidePermission()
        {
            uiPermissionMenu.HideMenu();
        }

        /// <summary>
        /// These set the permission menu's flags. Its camera and accessibility requests come back
        /// out as OnCameraRequested and OnRequestAccessibility.
        /// </summary>
        public void GrantAccess()
        {
            uiPermissionMenu.SetAccessPermission(true);
        }
        public void RevokeAccess()
        {
            uiPermissionMenu.SetAccessPermission(false);
        }
        public void GrantCamera()
        {
            uiPermissionMenu.SetCameraPermission(true);
        }
        public void RevokeCamera()
        {
            uiPermissionMenu.SetCameraPermission(false);
        }

        /// <summary>
        /// The permission menu's restart action comes back out as OnRestartApp.
        /// </summary>
        public void SetRestart(bool val)
        {
            uiPermissionMenu.SetRestart(val);
        }

		public void ShowNoBytes()
		{
			uiNoBytes.ShowMenu();
		}

        public void HideNoBytes()
        {
            uiNoBytes.HideMenu();
        }

        public void ShowApp()
        {
            uiAppMenu.ShowMenu();
        }

        public void HideApp()
        {
            uiAppMenu.HideMenu();
        }

		/// <summary>
		/// Logs each call before showing the loading screen.
		/// </summary>
		public void ShowLoading()
        {
            Debug.Log("ShowLoading");
            uiLoadingScreen?.ShowLoading();
        }

        public void HideLoading()
        {
            uiLoadingScreen?.HideLoading();
        }

        public void ShowLoginMenu()
        {
            uiLoginMenu?.ShowMenu();
        }

        public void HideLoginMenu()
        {
            uiLoginMenu?.HideMenu();
        }

        public void ShowBoardingMenu()
        {
            uiBoardingMenu?.ShowMenu();
        }

        public void HideBoardingMenu()
        {
            uiBoardingMenu?.HideMenu();
        }

        /// <summary>
        /// The sign and OTP views are parts of the boarding menu, not separate submenus.
        /// </summary>
        public void ShowSignMenu()
        {
            uiBoardingMenu?.ShowSignWidget(isEnabled: true);
        }

        public void HideSignMenu()
        {
            uiBoardingMenu?.ShowSignWidget(isEnabled: false);
        }

        public void ShowOTPMenu(bool isResent)
        {
            uiBoardingMenu?.ShowOTPMenu(isResent);
        }

        public void ShowEmailBindRequired()
        {
            uiBoardingMenu?.ShowEmailBindRequired();
        }

        public void ShowOTPInvalid(string verifyOtpResponse)
        {
            uiBoardingMenu?.ShowOTPInvalid(verifyOtpResponse);
        }

        /// <summary>
        /// Turns the layer on when the avatar menu is shown from outside, as the menu's OnOpen
        /// handler does.
        /// </summary>
        public void ShowAvatarMenu()
        {
            uiAvatarMenu?.ShowAvatarMenu();
            _clickAwayCanvasGroup.blocksRaycasts = true;
        }

        /// <summary>
        /// The layer stays on if the background menu is still open.
        /// </summary>
        public void HideAvatarMenu()
        {
            uiAvatarMenu?.HideAvatarMenu();
            CheckHideClickAway();
        }


        public void ShowFreeTrial()
        {
            uiAvatarMenu?.ShowFreeTrial();
        }

        public void HideFreeTrial()
        {
            uiAvatarMenu?.HideFreeTrial();
        }

        public void ShowPopupVirtualCamera()
        {
            uiVirtualCameraPopup?.ShowMenu();
        }

        public void ShowRestartPopup()
        {
            uiVirtualCameraPopup?.ShowRestartPopup();
        }
        public void HidePopupVirtualCamera()
        {
            uiVirtualCameraPopup?.HideMenu();
        }

        /// <summary>
        /// Besides rebuilding the avatar list, this returns the background menu to its first tab,
        /// index 0.
        /// </summary>
        public void RefreshAvatar(BytesDataResponse response, int defaultByteId)
        {
            uiAvatarMenu.RefreshAvatarList(response, defaultByteId);
            uiBackgroundMenu.ShowTabMenu(0);
        }

        public void RefreshBackgroundPresets(Texture2D[] backgrounds)
        {
            uiBackgroundMenu.RefreshBackgroundPresets(backgrounds);
        }

        public void RefreshColorPresets(string[] colors)
        {
            uiBackgroundMenu.RefreshColorPresets(colors);
        }

        public void RefreshRecentColors(string[] colors)
        {
            uiBackgroundMenu.RefreshRecentColors(colors);
        }

        public void AddRecentColor(Color color){
            uiBackgroundMenu.AddRecentColor(color);
        }

        public void RefreshUploadedBackground(Texture2D[] response)
        {
            uiBackgroundMenu.RefreshUploadedBackground(response);
        }

        /// <summary>
        /// Both feed the loading screen, the same panel that ShowLoading and HideLoading switch.
        /// </summary>
        public void SetProcessInfo(string info)
        {
            uiLoadingScreen?.SetProcessInfo(info);
        }

        public void SetProcessPercentage(float percentage)
        {
            uiLoadingScreen?.SetProcessPercentage(percentage);
        }
        

        public void HideBackgroundMenu()
        {
            uiBackgroundMenu?.HideBackgroundMenu();
            CheckHideClickAway();
        }

        /// <summary>
        /// Releases the click-away layer only when both menus are hidden. For example, closing the
        /// avatar menu while the background menu is open leaves the layer blocking clicks.
        /// </summary>
        void CheckHideClickAway()
        {
            if (uiAvatarMenu.IsHide && uiBackgroundMenu.IsHide)
            {
                _clickAwayCanvasGroup.blocksRaycasts = false;
            }
        }

        /// <summary>
        /// Mirrors ShowAvatarMenu: the layer is turned on whenever the background menu is shown
        /// from outside.
        /// </summary>
        public void ShowBackgroundMenu()
        {
            uiBackgroundMenu?.ShowBackgroundMenu();
            _clickAwayCanvasGroup.blocksRaycasts = true;
        }

        public void SetFirstcam()
        {
            uiFaceTrackingMenu?.SetFirstCam();
        }

        public void SetNoVirtualCamera()
        {
            uiFaceTrackingMenu?.SetButtonStartActivated(true);
        }

        public void ShowFreeTrialBanner()
        {
            uiAvatarMenu?.ShowBannerFreeTrial();
        }

        public void HideFreeTrialBanner()
        {
            uiAvatarMenu?.HideBannerFreeTrial();
        }
        public void ShowManualUpdate()
        {
            uiManualUpdate?.ShowMenu();
        }
        public void HideManualUpdate()
        {
            uiManualUpdate?.HideMenu();
        }

        public void HideLoadingAsset()
        {
            panelLoadingAsset.SetActive(false);
        }

        /// <summary>
        /// Shows or hides the rotate menu's reset button. A press on it is passed on as
        /// OnResetPosition.
        /// </summary>
        public void ShowResetPositionButton(bool value)
        {
            uiRotateMenu.ShowResetButton(value);
        }

		internal void ShowLoadingAsset()
		{
            panelLoadingAsset.SetActive(true);
		}

		/// <summary>
		/// Gives the active character to the recalibration menu. SetupSmoothingConfig does the same
		/// for the smoothing menu, whose value is also set by the high-smoothing handler in
		/// Initialization.
		/// </summary>
		internal void SetTargetAvatar(CharacterEntity currentEntity)
		{
			uiRecallibrateMenu.SetTargetAvatar(currentEntity);
        }

        internal void SetupSmoothingConfig(CharacterEntity currentEntity)
        {
            uiSmoothingConfigMenu.Setup(currentEntity);
        }

	}
	
}
