using Cysharp.Threading.Tasks;
using Loyalty;
using Newtonsoft.Json;
using SolriBex.Dojo;
using SolriBex.Dojo.Domain;
using SolriBex.EnvironmentManagement;
using SolriBex.Manager;
using SolriBex.Shared;
using UnityEngine;

namespace SolriBex.Studio
{
    /// <summary>
    /// The studio scene's root. Sets the environment and the REST base from it, initialises the UI and the
    /// managers, joins each StudioManagerUI action to the manager call that it names, and each manager event
    /// back to the StudioManagerUI method that shows it. The chosen avatar is built and shown by the dojo's
    /// renderer, driven with the dojo's events.
    /// </summary>
    public class StudioManager : MonoBehaviour
    {
        [SerializeField] private string environmentName;
        [SerializeField] private EnvironmentManager environmentManager;
        [SerializeField] private StudioManagerUI ui;

        [SerializeField] private BoardingManager boardingManager;
        [SerializeField] private Web3Manager web3Manager;
        [SerializeField] private AvatarSelectionManager avatarSelectionManager;
        [SerializeField] private BackgroundManager backgroundManager;
        [SerializeField] private ColorPickerManager colorPickerManager;
        [SerializeField] private VirtualCameraManager virtualCameraManager;
        [SerializeField] private SettingsManager settingsManager;
        [SerializeField] private PermissionManager permissionManager;
        [SerializeField] private ReportManager reportManager;
        [SerializeField] private SpoutManager spoutManager;
        [SerializeField] private DojoManager dojoManager;

        /// <summary>Where the avatar stands: rotated and reset by the rotate menu; the character itself once it is built.</summary>
        [SerializeField] private Transform avatarRoot;

        private CharacterEntity _character;
        /// <summary>False once the avatar is deselected or the account logs out: a character whose build ends after that is unloaded.</summary>
        private bool _avatarSelected;

        private ChallengeResponse _challenge;
        private string _walletAddress;

        private void Awake()
        {
            environmentManager.SetEnvironment(environmentName, null);
            StudioAPI.BaseURL = EnvironmentManager.GetEnvironmentValue("REST_BASE_URL");
        }

        private void Start()
        {
            ui.Initialization();
            ui.SetTargetAvatar(null);
            backgroundManager.Initialize();
            colorPickerManager.Initialization();
            virtualCameraManager.Initialization();
            settingsManager.Initialization();
            permissionManager.Initialization();

            JoinBoarding();
            JoinAvatars();
            JoinBackgrounds();
            JoinSettings();
            JoinDevices();

            ui.RefreshSettings(settingsManager.UserSettings);
            CharacterEntity.OnReadyChat += OnCharacterReady;
            QueueDojoEvent("app/set-environment", environmentName);
        }

        private void OnDestroy()
        {
            CharacterEntity.OnReadyChat -= OnCharacterReady;
        }

        /// <summary>Hands one event to the dojo, as its websocket client would send it.</summary>
        private void QueueDojoEvent<T>(string eventName, T data)
        {
            dojoManager.QueueEvent(JsonConvert.SerializeObject(new WebsocketEvent<T> { eventName = eventName, data = data }));
        }

        #region Start-up and sign-in

        private void JoinBoarding()
        {
            ui.OnSplashComplete += () =>
            {
                ui.ShowPermission();
                boardingManager.Board().Forget();
            };

            boardingManager.OnBoardRequired += () =>
            {
                ui.HideLoading();
                ui.ShowBoardingMenu();
            };
            ui.OnSendOTP += (request, resent) => boardingManager.SendOTP(request, resent).Forget();
            ui.OnVerifyOTP += request => boardingManager.VerifyOTP(request).Forget();
            boardingManager.OnOTPSent += ui.ShowOTPMenu;
            boardingManager.OnEmailBindRequired += ui.ShowEmailBindRequired;
            boardingManager.OnOTPInvalid += ui.ShowOTPInvalid;

            ui.OnConnectWallet += () => ConnectWallet().Forget();
            web3Manager.OnAccountConnected += async args =>
            {
                var account = await args.GetAccount();
                boardingManager.Challenge(account.Address).Forget();
            };
            web3Manager.OnAccountDisconnected += args => ui.HideSignMenu();
            boardingManager.OnChallengeReceived += (challenge, walletAddress) =>
            {
                _challenge = challenge;
                _walletAddress = walletAddress;
                ui.ShowSignMenu();
            };
            ui.OnSignWallet += () => SignWallet().Forget();
            ui.OnDisconnectWallet += () => web3Manager.DisconnectWallet().Forget();
            boardingManager.OnChallengeFailure += ui.HideSignMenu;
            boardingManager.OnLoginFailure += ui.HideSignMenu;

            boardingManager.OnAuthorized += () =>
            {
                ui.HideSignMenu();
                ui.HideBoardingMenu();
                ui.ShowLoading();
                ui.SetProcessInfo("Fetching your avatars...");
                ui.SetProcessPercentage(0f);
                avatarSelectionManager.RefreshAvatarList().Forget();
            };

            ui.OnLogout += () => boardingManager.Logout().Forget();
            ui.OnTryAnotherWallet += Disconnect;
            ui.OnDisconnect += Disconnect;
            boardingManager.OnLoggedOut += () =>
            {
                avatarSelectionManager.StopTrialCountdown();
                _avatarSelected = false;
                Singleton<RenderManager>.Instance.Unload();
                ui.HideApp();
                ui.HideNoBytes();
                ui.HideAvatarMenu();
                ui.HideBackgroundMenu();
                ui.HideFreeTrialBanner();
                ui.HideLoading();
                ui.ShowBoardingMenu();
            };
        }

        private async UniTaskVoid ConnectWallet()
        {
            await web3Manager.InitializeConnection();
            web3Manager.OpenConnectModal();
        }

        private async UniTaskVoid SignWallet()
        {
            var signature = _challenge != null ? await web3Manager.SignMessage(_challenge) : null;
            if (signature == null)
            {
                ui.HideSignMenu();
                return;
            }

            await boardingManager.Login(new LoginRequest
            {
                Nonce = _challenge.Nonce,
                WalletPublicKey = _walletAddress,
                Signature = signature
            });
        }

        private void Disconnect()
        {
            web3Manager.DisconnectWallet().Forget();
            boardingManager.Logout().Forget();
        }

        #endregion

        #region Avatars

        private void JoinAvatars()
        {
            avatarSelectionManager.OnAvatarListRefreshed += response =>
            {
                ui.SetProcessPercentage(100f);
                ui.HideLoading();
                if (response.Bytes == null || response.Bytes.Count == 0)
                {
                    ui.ShowNoBytes();
                    return;
                }

                ui.HideNoBytes();
                ui.RefreshAvatar(response, PlayerPrefs.GetInt("RecentByteId"));
                ui.ShowApp();
                if (!avatarSelectionManager.SelectAvatarByByteId(PlayerPrefs.GetInt("RecentByteId")))
                    ui.ShowAvatarMenu();
            };

            ui.OnAvatarSelected += index => avatarSelectionManager.SelectAvatar(index);
            avatarSelectionManager.OnAvatarSelected += (index, build) =>
            {
                ui.HideFreeTrial();
                if (build.ByteData.IsTrial)
                {
                    ui.ShowFreeTrialBanner();
                    avatarSelectionManager.StartTrialCountdown();
                }
                else
                {
                    ui.HideFreeTrialBanner();
                }

                backgroundManager.FetchPresets(avatarSelectionManager.SelectedSymbol).Forget();
                backgroundManager.FetchUploadedBackgrounds().Forget();
                backgroundManager.FetchRecentColors().Forget();
                _avatarSelected = true;
                ui.ShowLoadingAsset();
                QueueDojoEvent("app/change-character-by-traits", JsonConvert.DeserializeObject<TraitsData>(build.ByteData.Traits));
            };
            avatarSelectionManager.OnAvatarDeselected += () =>
            {
                _avatarSelected = false;
                Singleton<RenderManager>.Instance.Unload();
                ui.ShowResetPositionButton(false);
                ui.HideFreeTrialBanner();
                ui.ShowFreeTrial();
                ui.ShowAvatarMenu();
            };
        }

        /// <summary>The dojo's character is ready: it becomes what the rotate menu, recalibrate, smoothing and the settings act on; one whose avatar was deselected meanwhile is unloaded.</summary>
        private void OnCharacterReady()
        {
            ui.HideLoadingAsset();
            if (!_avatarSelected)
            {
                Singleton<RenderManager>.Instance.Unload();
                return;
            }

            _character = dojoManager.spawnPoint.GetComponentInChildren<CharacterEntity>();
            avatarRoot = _character.transform;
            ui.ShowResetPositionButton(true);
            ui.SetTargetAvatar(_character);
            ui.SetupSmoothingConfig(_character);
            settingsManager.ToggleHeadTracking(_character);
            settingsManager.ToggleHandTracking(_character);
        }

        #endregion

        #region Backgrounds and colours

        private void JoinBackgrounds()
        {
            backgroundManager.OnBackgroundPresetsUpdated += ui.RefreshBackgroundPresets;
            backgroundManager.OnUploadedBackgroundsUpdated += ui.RefreshUploadedBackground;
            backgroundManager.OnColorPresetsUpdated += ui.RefreshColorPresets;
            backgroundManager.OnRecentColorsUpdated += ui.RefreshRecentColors;

            ui.OnBackgroundPresetSelected += backgroundManager.SelectBackgroundImage;
            ui.OnUploadedBackgroundSelected += backgroundManager.SelectUploadedImage;
            ui.OnColorPresetSelected += backgroundManager.SelectColor;
            ui.OnRecentColorSelected += backgroundManager.SelectRecentColor;
            backgroundManager.OnBackgroundImageSelected += url => avatarSelectionManager.UpdateBackgroundImage(url).Forget();
            backgroundManager.OnBackgroundColorSelected += color => avatarSelectionManager.UpdateBackgroundColor(color).Forget();
            backgroundManager.OnBackgroundImageSelected += url => QueueDojoEvent("app/change-background-image", new ChangeBackgroundImageRequest { imageUri = url });
            backgroundManager.OnBackgroundColorSelected += color => QueueDojoEvent("app/change-background-color", new ChangeBackgroundColorRequest { hexColor = color });

            ui.OnUploadImage += () => FileBrowser.BrowseImage((texture, path) => backgroundManager.UploadBackgroundImage(texture, path).Forget());

            ui.OnColorPick += colorPickerManager.ShowColorPicker;
            ui.OnColorPickerClosed += () => colorPickerManager.ShowColorPicker(false);
            ui.OnColorSelected += color =>
            {
                var hex = "#" + ColorUtility.ToHtmlStringRGB(color);
                ui.AddRecentColor(color);
                backgroundManager.AddLocalRecentColor(hex);
                avatarSelectionManager.UpdateBackgroundColor(hex).Forget();
                QueueDojoEvent("app/change-background-color", new ChangeBackgroundColorRequest { hexColor = hex });
            };
        }

        #endregion

        #region Settings

        private void JoinSettings()
        {
            ui.OnFaceTrackingToggled += val => settingsManager.ToggleFaceTracking(_character, val);
            ui.OnEyesLipsTrackingToggled += val => settingsManager.ToggleEyesLipsTracking(_character, val);
            ui.OnHandTrackingToggled += val => settingsManager.ToggleHandTracking(_character, val);
            ui.OnIdleAnimationToggled += val => settingsManager.ToggleHandTracking(_character, !val);
            ui.OnHighSmoothnessToggled += settingsManager.ToggleHighSmoothness;
            ui.OnTargetFPSChanged += settingsManager.ChangeTargetFPS;
            ui.OnVirtualCameraToggled += settingsManager.ToggleVirtualCamera;

            ui.OnRotate += val => avatarRoot.localRotation = Quaternion.Euler(0f, val, 0f);
            ui.OnResetPosition += () =>
            {
                avatarRoot.localPosition = Vector3.zero;
                avatarRoot.localRotation = Quaternion.identity;
            };
        }

        #endregion

        #region Devices, permissions, report

        private void JoinDevices()
        {
            ui.OnActivateVirtualCamera += virtualCameraManager.StartVirtualCamera;
            ui.OnDeactivateVirtualCamera += virtualCameraManager.StopVirtualCamera;
            ui.OnReActivateVirtualCamera += () =>
            {
                virtualCameraManager.StopVirtualCamera();
                virtualCameraManager.StartVirtualCamera();
            };
            virtualCameraManager.OnVirtualCameraNotInstalled += () =>
            {
                ui.SetNoVirtualCamera();
                ui.ShowPopupVirtualCamera();
            };
            ui.OnInstallVirtualCamera += () =>
            {
                virtualCameraManager.InstallVirtualCamera();
                ui.ShowRestartPopup();
            };

            ui.OnToggleActivateSpout += spoutManager.SetSenderState;

            ui.OnCameraRequested += permissionManager.RequestCameraAccess;
            ui.OnRequestAccessibility += permissionManager.RequestAccessibilityAccess;
            ui.OnAccessibilityRequested += permissionManager.RequestAccessibilityAccess;
            permissionManager.OnCameraAccessGranted += () =>
            {
                ui.GrantCamera();
                ui.HidePermission();
            };
            permissionManager.OnCameraAccessDenied += ui.RevokeCamera;
            permissionManager.OnAccessibilityAccessGranted += () =>
            {
                ui.GrantAccess();
                ui.SetRestart(true);
            };
            permissionManager.OnAccessibilityAccessDenied += ui.RevokeAccess;
            ui.OnRestartApp += Application.Quit;

            ui.OnReportSubmitted += report => reportManager.SendReport(report, avatarSelectionManager.SelectedAvatar);
        }

        #endregion
    }
}
