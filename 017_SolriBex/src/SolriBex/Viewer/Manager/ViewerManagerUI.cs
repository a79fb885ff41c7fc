/*
 * Connects a viewer's many UI panels to callbacks supplied by an owning component, and relays
 * state from that owner back into the panels. Init finds each panel among this GameObject's
 * children, including inactive ones, hands it the matching public delegate fields, and then calls
 * the panel's own Init. After that, the public methods push data into the panels, sometimes
 * sending one value to several of them. The owner must assign the delegate fields before calling
 * Init, because most fields are copied into the panels at that moment. Reassigning a field later
 * does not reach a panel, except for the recording-studio callbacks, which are read at call time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Object = UnityEngine.Object;


using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;

using Sirenix.Utilities;
using Sirenix.OdinInspector;
using VelreLin.Tool.UI;
using VelreLin.Extension;
using VelreLin;

using VelreLin.Shader.Shadow;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;
using Reown.AppKit;
using Reown.AppKit.Unity;
using Reown.AppKit.Unity.Model;
using static SolriBex.DataManagement.Data.AssetData;
using uLipSync;
using SolriBex.Viewer.DataManagement.Enum;
using DG.Tweening;

namespace SolriBex.Viewer.Manager
{
    /// <summary>
    /// Holds no logic of its own beyond routing. Each public delegate field is the owner's handler
    /// for one panel event, and each public method is one way for the owner to update what the
    /// panels display.
    /// </summary>
    public class ViewerManagerUI : MonoBehaviour
    {

        /// <summary>
        /// Callback fields filled in by the owner. Most are copied by value into panel delegates
        /// inside Init, so they must be set before Init runs and should not be replaced afterwards.
        /// </summary>
        public Func<List<AnimationClip>> OnGetClipList;
        public Func<Dictionary<string, List<AnimationClip>>> OnGetClipHierarchy;
        public Action OnAnimationPlay;
        public Action OnAnimationPause;
        public Action OnAnimationStop;
        public Action<AnimationClip> OnAnimationPlayClip;
        public Func<float> OnGetClipNormalizedTime;
        public Action<float> OnSetClipNormalizedTime;
        public Action<string, string, float> OnSetEmotion;
        public Action<string> OnJsonSourceEdited;
        public Action<string> OnAssetServerVersionEdited;
        public Action<string> OnPrefabSourceEdited;
        public Func<string, bool> OnAddressableExists;
        public Action<AssetDataSource> OnAssetDataSource;
        public Action<string> OnAssetSelected;
        public Action<string, string> OnSelectPrefab;
        public Action<int> OnForceNftIdx;
        public Func<string, AssetData[]> OnGetAssetDatas;
        public Func<Action<AssetData[]>, bool> OnGetAssetDatasFromPreOrder;
        public Func<string, int> OnGetTotalNft;
        public Action<string> OnSetCollection;
        public Action<AssetData> OnRefreshAssetSettings;
        public Func<string, Dictionary<string, string[]>> OnGetHiddenTraits;
        public Action<Material, SolriBexShaderData> OnSetShaderToMaterial;
        public Action<Material, SolriBexShaderData> OnApplyShaderDataToMaterialInProject;
        public Action<Material> OnSelectMaterialInProject;
        public Action<AssetData> OnPreOrderFilter;
        public Func<AssetData, string> OnGetAssetSourceName;
        public Func<AssetData, string> OnGetAssetSourceFolder;
        public Action<string> OnSelectFolderSource;
        public Action<string, string> OnSelectPrefabSource;
        public Func<TraitType, string> OnGetAssetVersioning;
        public Action<string, float> OnBlendShapeOverrideEdit;
        public Action<AssetData, Dictionary<string, float>> OnBlendShapeOverrideSave;
        public Func<AssetData, bool> OnBlendShapeOverrideCheckSettingFileExists;
        public Action<AssetData> OnSelectBlendShapeOverrideSettingFile;
        public Action<AssetData> OnAutoMapAnimationToEmotion;
        public Action<bool> OnViewerAnimOverridePreviewState;
        public Action<PreOrderData> OnLoadPreOrderCharacter;
        public Action OnSelectViewerCamera;
        public Action<string> OnSelectVolumeProfile;
        public Action<CameraViewType> OnSetViewerCameraView;
        public Action<CameraViewType, float> OnSetViewerCameraPosition;
        public Action<CameraViewType, float> OnSetViewerCameraRotation;
        public Action<CameraViewType, float> OnSetViewerCameraZoom;
        public Action<Color> OnSetCameraBgColor;
        public Action<DojoCameraData> OnDojoCameraDataEdit;
        public Action<CollectionData> OnDojoCameraDataSave;
        public Action<bool> OnFocusCamToggled;
        public Action OnSaveAmbiencePreset;
        public Action OnSelectLight;
        public Action<float> OnSetLightEulerAngleX;
        public Action<float> OnSetLightEulerAngleY;
        public Action<float> OnSetLightIntensity;
        public Action<Color> OnSetLightColor;
        public Action<bool> OnSetVolumeState;
        public Action OnSelectBackground;
        public Action<bool> OnBackgroundVisibility;
        public Action<string> OnCharacterPresetNew;
        public Action<string> OnCharacterPresetSelect;
        public Action<CollectionData> OnEditCollectionData;
        public Action<CollectionData> OnSaveCollectionData;
        public Action<SolriBexShaderData> OnEditCollectionShaderData;
        public Action OnSelectCollectionPreset;
        public Action<AudioClip> OnPlayAudioClip;
        public Action OnPauseAudioClip;
        public Action OnStopAudioClip;
        public Action<float> OnPitchAudioChanged;
        public Action<float> OnVolumeAudioChanged;
        public Action<string> OnPlayEmotionSequencer;
        public Action<bool> OnSetHDRState;
        public Action<int> OnSetAntiAliasingLevel;
        public Action<bool> OnSetPostProcessingState;
        public Action<string> OnSetQualityLevel;
        public Action<string, string, Action, Action<string>> OnUserLogin;
        public Action OnUserLogout;
        public Action<NFTGroup, Action, Action<string>> OnDownloadBlockchainJsonToLocal;
        public Action<NFTGroup, Action, Action<string>> OnDownloadBlockchainPictureToLocal;
        public Action<NFTGroup> OnExportNftJsonToAssetDataCSV;
        public Action<NFTGroup> OnExportNftJsonToPreOrderCSV;
        public Action<NFTGroup> OnUpdateCurrentTraits;
        public Action<NFTGroup> OnUpdateAllTraits;
        public Action<NFTGroup, Action, Action<string>> OnDownloadAssetDataToUnityProject;
        public Action<NFTGroup, Action, Action<string>> OnDownloadPreOrderDataToUnityProject;
        public Action OnUpdateMissingJsonFromPreOrder;
        public Action<NFTGroup, Action, Action<string>> OnDownloadPreOrderDataToLocal;
        public Action<RecordStudioData> OnRecordStudioEditSettings;
        public Action<string> OnRecordStudioLoadPreset;
        public Action<string> OnOpenSingleRenderOutputFolder;
        public Action<string> OnSelectRecordStudioPresetFileInProject;
        public Action<RecordStudioData, Action<RecordStudioData>> OnRecordStudioSavePreset;
        public Action OnSelectMainCamera;
        public Action<bool> OnOverrideBackgroundState;
        public Action<Color> OnOverrideBackgroundColor;
        public Action<RecordStudioData> OnRecordStudioRecordSequence;
        public Action<string> OnOpenBatchRenderOutputFolder;
        public Action OnOpenBatchRenderOutputFolderRoot;
        public Action<RecordStudioBatchData> OnBatchRender;
        public Action<string, Action, Action<string>> OnLoadAssetBundleFromURL;
        public Action OnClearScene;

        /// <summary>
        /// Stored by Init from its argument; nothing else in this class reads it.
        /// </summary>
        Canvas canvas;
        UIAdminMenu uiAdminMenu;
        UIAmbienceMenu uiAmbience;
        UIAnimationMenu uiAnimMenu;
        /// <summary>
        /// The first animation player found under the animation menu. All players, this one
        /// included, are wired through uiAnimPlayers.
        /// </summary>
        UIAnimationPlayerMenu uiAnimPlayer;
        /// <summary>
        /// Every animation player under this GameObject. The animation methods send each call to
        /// all of them, so several players stay in sync.
        /// </summary>
        UIAnimationPlayerMenu[] uiAnimPlayers;
        UIAssetMenu uiAsset;
        UIAssetSettingMenu uiAssetSetting;
        UICalendarMenu uiCalendar;
        UICameraMenu uiCamera;
        UICharacterBuilderProgress uiCharacterBuilderProgress;
        UICharacterBuilderProgressWidget uiCharacterBuilderProgressWidget;
        UICharacterPreset uiCharacterPreset;
        UICollectionMenu uiCollection;
        UIColorPicker uiColorPicker;
        UIDojoCameraMenu uiDojoCamSetting;
        /// <summary>
        /// The first emotion menu under the animation menu. It is the one the emotion getters read
        /// from.
        /// </summary>
        UIEmotionMenu uiEmotion;
        /// <summary>
        /// Every emotion menu under this GameObject. Each one receives SetEmotionValues and the
        /// same OnSetEmotion handler.
        /// </summary>
        UIEmotionMenu[] uiEmotionMenus;
        UIEmotionSequencerMenu uiEmotionSequencerMenu;
        UIIntro uiIntro;
        UILipsyncPreviewMenu uiLipsyncPreview;
        UIRecorderStudioMenu uiRecordingStudio;
        UIRecorderStudioPreview uiRecordingStudioPreview;
        UISandboxMenu uiSandbox;
        UIServerData uiServerData;
        UISettingMenu uiSetting;
        UIUserLogin uiUserLogin;
        UINowLoading uiNowLoading;
        UIPrompt uiPrompt;
        UITopBar uiTopBar;
        UIDebugTab uiRightMenuTab;
        UIDebug uiRightMenu;
        UIUserInfo uiUserInfo;


        /// <summary>
        /// Must run once, after the delegate fields are assigned. Each lookup passes true, so
        /// panels on inactive objects are found too. If a panel type is absent, the lookup returns
        /// null and the next member access throws a NullReferenceException. In general the
        /// delegates are assigned before each panel's Init, so the panel can use them during its
        /// own setup.
        /// </summary>
        public void Init(Canvas canvas)
        {
            Debug.Log("ViewerManagerUI.Init()");
            this.canvas = canvas;

            uiAdminMenu = gameObject.GetComponentInChildren<UIAdminMenu>(true);
            // Plain delegate assignment copies whatever handler the field holds right now. A null
            // field leaves the panel with no handler even if the owner sets it later.
            uiAdminMenu.OnDownloadBlockchainJsonToLocal = OnDownloadBlockchainJsonToLocal;
            uiAdminMenu.OnDownloadBlockchainPictureToLocal = OnDownloadBlockchainPictureToLocal;
            uiAdminMenu.OnExportNftJsonToAssetDataCSV = OnExportNftJsonToAssetDataCSV;
            uiAdminMenu.OnExportNftJsonToPreOrderCSV = OnExportNftJsonToPreOrderCSV;
            uiAdminMenu.OnUpdateCurrentTraits = OnUpdateCurrentTraits;
            uiAdminMenu.OnUpdateAllTraits = OnUpdateAllTraits;
            uiAdminMenu.OnDownloadAssetData = OnDownloadAssetDataToUnityProject;
            uiAdminMenu.OnDownloadPreOrderData = OnDownloadPreOrderDataToUnityProject;
            uiAdminMenu.OnUpdateMissingJsonFromPreOrder = OnUpdateMissingJsonFromPreOrder;
            uiAdminMenu.Init();


            uiAmbience = gameObject.GetComponentInChildren<UIAmbienceMenu>(true);
            uiAmbience.OnSavePreset = OnSaveAmbiencePreset;
            uiAmbience.OnSelectLight = OnSelectLight;
            uiAmbience.OnSetLightEulerAngleX = OnSetLightEulerAngleX;
            uiAmbience.OnSetLightEulerAngleY = OnSetLightEulerAngleY;
            uiAmbience.OnSetLightIntensity = OnSetLightIntensity;
            uiAmbience.OnSetLightColor = OnSetLightColor;
            uiAmbience.OnSelectCamera = OnSelectViewerCamera;
            uiAmbience.OnSelectVolumeProfile = OnSelectVolumeProfile;
            uiAmbience.OnSetVolumeState = OnSetVolumeState;
            uiAmbience.OnSetCameraBgColor = OnSetCameraBgColor;
            uiAmbience.OnSelectBackground = OnSelectBackground;
            uiAmbience.OnBackgroundVisibility = OnBackgroundVisibility;
            uiAmbience.Init();


            uiAnimMenu = gameObject.GetComponentInChildren<UIAnimationMenu>(true);

            // Searched only under the animation menu, whereas AnimationPlayerMenusInit searches
            // the whole hierarchy below this GameObject.
            uiAnimPlayer = uiAnimMenu.GetComponentInChildren<UIAnimationPlayerMenu>(true);
            AnimationPlayerMenusInit();


            uiAsset = gameObject.GetComponentInChildren<UIAssetMenu>(true);
            uiAsset.OnJsonSourceEdited = OnJsonSourceEdited;
            uiAsset.OnAssetServerVersionEdited = OnAssetServerVersionEdited;
            uiAsset.OnPrefabSourceEdited = OnPrefabSourceEdited;
            uiAsset.OnAddressableExists = OnAddressableExists;
            uiAsset.OnAssetDataSource = OnAssetDataSource;
            uiAsset.OnAssetSelected = OnAssetSelected;
            uiAsset.OnSelectPrefab = OnSelectPrefab;
            uiAsset.OnForceNftIdx = OnForceNftIdx;
            uiAsset.OnGetAssetDatas = OnGetAssetDatas;
            uiAsset.OnGetAssetDatasFromPreOrder = OnGetAssetDatasFromPreOrder;
            uiAsset.OnGetTotalNft = OnGetTotalNft;
            // Uses += instead of =, so the owner's handler is added to any handler the asset panel
            // already holds, rather than replacing it.
            uiAsset.OnSetCollection += OnSetCollection;
            uiAsset.OnRefreshAssetSettings = OnRefreshAssetSettings;
            uiAsset.OnGetHiddenTraits = OnGetHiddenTraits;
            uiAsset.OnPreOrderFilter = OnPreOrderFilter;
            uiAsset.Init();


            uiAssetSetting = gameObject.GetComponentInChildren<UIAssetSettingMenu>(true);
            uiAssetSetting.OnGetAssetSourceName = OnGetAssetSourceName;
            uiAssetSetting.OnGetAssetSourceFolder = OnGetAssetSourceFolder;
            uiAssetSetting.OnSelectFolderSource = OnSelectFolderSource;
            uiAssetSetting.OnSelectPrefabSource = OnSelectPrefabSource;
            uiAssetSetting.OnGetAssetVersioning = OnGetAssetVersioning;
            uiAssetSetting.OnSetShaderToMaterial = OnSetShaderToMaterial;
            uiAssetSetting.OnApplyShaderDataToMaterialInProject = OnApplyShaderDataToMaterialInProject;
            // Bound to this class's OpenColorPicker, so the asset settings and collection menus
            // share one color picker. The method reads uiColorPicker when it is called, so it
            // works even though that field is assigned further down.
            uiAssetSetting.OnColorPicker = OpenColorPicker;
            uiAssetSetting.OnSelectMaterialInProject = OnSelectMaterialInProject;
            uiAssetSetting.OnBlendShapeOverrideEdit = OnBlendShapeOverrideEdit;
            uiAssetSetting.OnBlendShapeOverrideSave = OnBlendShapeOverrideSave;
            uiAssetSetting.OnBlendShapeOverrideCheckSettingFileExists = OnBlendShapeOverrideCheckSettingFileExists;
            uiAssetSetting.OnSelectBlendShapeOverrideSettingFile = OnSelectBlendShapeOverrideSettingFile;
            uiAssetSetting.OnAutoMapAnimationToEmotion = OnAutoMapAnimationToEmotion;
            uiAssetSetting.OnViewerAnimOverridePreviewState = OnViewerAnimOverridePreviewState;
            uiAssetSetting.Init();

            uiCalendar = gameObject.GetComponentInChildren<UICalendarMenu>(true);
            uiCalendar.OnDownloadPreOrderDataToLocal = OnDownloadPreOrderDataToLocal;
            uiCalendar.OnLoadNft = OnLoadPreOrderCharacter;
            // The delegate type of OnPrompt decides which of the two Prompt overloads the method
            // group binds to.
            uiCalendar.OnPrompt = Prompt;
            uiCalendar.Init();

            uiCamera = gameObject.GetComponentInChildren<UICameraMenu>(true);
            uiCamera.OnSelectCamera = OnSelectViewerCamera;
            uiCamera.OnSetCameraView = OnSetViewerCameraView;
            uiCamera.OnCameraPosition = OnSetViewerCameraPosition;
            uiCamera.OnCameraRotation = OnSetViewerCameraRotation;
            uiCamera.OnCameraZoom = OnSetViewerCameraZoom;
            uiCamera.Init();

            uiCharacterBuilderProgress = gameObject.GetComponentInChildren<UICharacterBuilderProgress>(true);
            uiCharacterBuilderProgress.Init();
            uiCharacterBuilderProgressWidget = gameObject.GetComponentInChildren<UICharacterBuilderProgressWidget>(true);
            // The widget toggles the progress panel directly, without going through the owner.
            uiCharacterBuilderProgressWidget.OnShowProgressToggle = uiCharacterBuilderProgress.ToggleState;
            uiCharacterBuilderProgressWidget.Init();

            uiCharacterPreset = gameObject.GetComponentInChildren<UICharacterPreset>(true);
            uiCharacterPreset.OnCreateNewPreset = OnCharacterPresetNew;
            uiCharacterPreset.OnSelectPreset = OnCharacterPresetSelect;
            uiCharacterPreset.Init();

            uiColorPicker = gameObject.GetComponentInChildren<UIColorPicker>(true);
            uiColorPicker.Init();

            uiDojoCamSetting = gameObject.GetComponentInChildren<UIDojoCameraMenu>(true);
            // Added with +=, like the asset panel's collection callback, so handlers the dojo menu
            // already has are kept.
            uiDojoCamSetting.OnDataEdit += OnDojoCameraDataEdit;
            uiDojoCamSetting.OnSaveData += OnDojoCameraDataSave;
            uiDojoCamSetting.OnDojoCamToggled = OnFocusCamToggled;
            uiDojoCamSetting.Init();
            // Both dropdowns are filled after Init. Their options are the enum names as
            // Enum.GetNames returns them, in order of the underlying values.
            uiDojoCamSetting.AddFocusTypeDropdownList(Enum.GetNames(typeof(CamBasePositionType)));
            uiDojoCamSetting.AddCamOrientationDropdownList(Enum.GetNames(typeof(global::CameraOrientation)));

            uiCollection = gameObject.GetComponentInChildren<UICollectionMenu>(true);
            uiCollection.OnEditPreset = OnEditCollectionData;
            uiCollection.OnColorPicker = OpenColorPicker;
            uiCollection.OnSavePreset = OnSaveCollectionData;
            uiCollection.OnSelectPreset = OnSelectCollectionPreset;
            uiCollection.OnEditShaderData = OnEditCollectionShaderData;
            uiCollection.Init();

            // Also searched under the animation menu only. EmotionMenusInit then wires every
            // emotion menu in the whole hierarchy.
            uiEmotion = uiAnimMenu.GetComponentInChildren<UIEmotionMenu>(true);
            EmotionMenusInit();

            uiEmotionSequencerMenu = uiAnimMenu.GetComponentInChildren<UIEmotionSequencerMenu>(true);
            uiEmotionSequencerMenu.OnPlaySequencer = OnPlayEmotionSequencer;

            uiLipsyncPreview = uiAnimMenu.GetComponentInChildren<UILipsyncPreviewMenu>(true);
            uiLipsyncPreview.OnPlayClip = OnPlayAudioClip;
            uiLipsyncPreview.OnPause = OnPauseAudioClip;
            uiLipsyncPreview.OnStop = OnStopAudioClip;
            uiLipsyncPreview.OnPitchChanged = OnPitchAudioChanged;
            uiLipsyncPreview.OnVolumeChanged = OnVolumeAudioChanged;

            uiIntro = gameObject.GetComponentInChildren<UIIntro>(true);

            uiServerData = gameObject.GetComponentInChildren<UIServerData>(true);
            uiServerData.Init();
            // Download progress and completion from the server panel go to the loading overlay.
            // uiNowLoading is only assigned further down, which is why NowLoadingProgress checks
            // it before use.
            uiServerData.OnDownloadProgress = NowLoadingProgress;
            uiServerData.OnDownloadComplete = NowLoadingClose;

            uiPrompt = gameObject.GetComponentInChildren<UIPrompt>(true);
            uiPrompt.Init();

            uiUserLogin = gameObject.GetComponentInChildren<UIUserLogin>(true);
            uiUserLogin.OnUserValid = OnUserLogin;
            uiUserLogin.Init();
            // The login panel is opened as soon as it is set up, so it is visible right after
            // Init.
            uiUserLogin.Open();

            uiUserInfo = gameObject.GetComponentInChildren<UIUserInfo>(true);
            // The user-info panel reopens login through UserLoginOpen, which uses the same
            // uiUserLogin instance.
            uiUserInfo.OnOpenLogin = UserLoginOpen;
            uiUserInfo.OnLogout = OnUserLogout;
            uiUserInfo.Init();

            uiTopBar = gameObject.GetComponentInChildren<UITopBar>(true);

            uiNowLoading = gameObject.GetComponentInChildren<UINowLoading>(true);
            uiNowLoading.Init();

            uiRecordingStudio = gameObject.GetComponentInChildren<UIRecorderStudioMenu>(true);
            // Unlike the plain assignments above, these lambdas read the owner's field each time
            // the panel fires. A handler assigned after Init is therefore still used, but the
            // field must be non-null by the time the event happens.
            uiRecordingStudio.OnEditSettings = (data) => { OnRecordStudioEditSettings(data); };
            uiRecordingStudio.OnSelectMainCamera = () => { OnSelectMainCamera(); };
            uiRecordingStudio.OnOverrideBackgroundState = (state) => { OnOverrideBackgroundState(state); };
            uiRecordingStudio.OnOverrideBackgroundColor = (color) => { OnOverrideBackgroundColor(color); };
            uiRecordingStudio.OnLoadPreset = (presetName) => { OnRecordStudioLoadPreset(presetName); };
            uiRecordingStudio.OnSelectPresetFolderInProject = (presetName) => { OnSelectRecordStudioPresetFileInProject(presetName); };
            uiRecordingStudio.OnOpenSingleRenderOutputFolder = (presetName) => { OnOpenSingleRenderOutputFolder(presetName); };
            uiRecordingStudio.OnSavePreset = (data, onComplete) => { OnRecordStudioSavePreset(data, onComplete); };
            uiRecordingStudio.OnRecordSequence = (data) => { OnRecordStudioRecordSequence(data); };
            uiRecordingStudio.OnPrompt = Prompt;
            uiRecordingStudio.OnOpenBatchRenderOutputFolderRoot = () => { OnOpenBatchRenderOutputFolderRoot(); };
            uiRecordingStudio.OnOpenBatchRenderOutputFolder = (presetName) => { OnOpenBatchRenderOutputFolder(presetName); };
            uiRecordingStudio.OnBatchRender = (data) => { OnBatchRender(data); };
            uiRecordingStudio.Init();

            uiRecordingStudioPreview = gameObject.GetComponentInChildren<UIRecorderStudioPreview>(true);
            uiRecordingStudioPreview.Init();

            uiSetting = gameObject.GetComponentInChildren<UISettingMenu>(true);
            uiSetting.OnSetHDRState = OnSetHDRState;
            uiSetting.OnSetAntiAliasingLevel = OnSetAntiAliasingLevel;
            uiSetting.OnSetPostProcessingState = OnSetPostProcessingState;
            uiSetting.OnSetQualityLevel = OnSetQualityLevel;
            uiSetting.Init();

            uiSandbox = gameObject.GetComponentInChildren<UISandboxMenu>(true);
            uiSandbox.OnClearScene = OnClearScene;
            uiSandbox.OnLoadAssetBundleFromURL = OnLoadAssetBundleFromURL;
            uiSandbox.OnPromptMessage = Prompt;
            uiSandbox.Init();

            // The right-hand menu is hidden and shown by RenderSequenceState. Its tab control is
            // driven by ForceTab.
            uiRightMenu = gameObject.GetComponentInChildren<UIDebug>(true);
            uiRightMenuTab = gameObject.GetComponentInChildren<UIDebugTab>(true);
        }
        /// <summary>
        /// Finds every animation player, including inactive ones, and gives each the same
        /// clip-query and playback handlers before calling its Init. Running it again rescans the
        /// hierarchy and calls Init a second time on every player it finds.
        /// </summary>
        void AnimationPlayerMenusInit()
        {
            uiAnimPlayers = gameObject.GetComponentsInChildren<UIAnimationPlayerMenu>(true);
            foreach (var ui in uiAnimPlayers)
            {
                ui.OnGetClipHierarchy = OnGetClipHierarchy;
                ui.OnGetClipList = OnGetClipList;
                ui.OnPlay = OnAnimationPlay;
                ui.OnPause = OnAnimationPause;
                ui.OnStop = OnAnimationStop;
                ui.OnPlayClip = OnAnimationPlayClip;
                ui.OnGetClipNormalizedTime = OnGetClipNormalizedTime;
                ui.OnSetClipNormalizedTime = OnSetClipNormalizedTime;

                ui.Init();
            }
        }
        /// <summary>
        /// Public, so the owner can rescan after emotion menus are added. Each call replaces
        /// uiEmotionMenus and runs Init again on every menu found.
        /// </summary>
        public void EmotionMenusInit()
        {
            uiEmotionMenus = gameObject.GetComponentsInChildren<UIEmotionMenu>(true);

            foreach (var ui in uiEmotionMenus)
            {
                ui.OnSetEmotion = OnSetEmotion;
                ui.Init();
            }
        }
        /// <summary>
        /// The section's underlying enum value is used directly as the tab index. A section whose
        /// value is 2, for example, selects the third tab.
        /// </summary>
        public void ForceTab(UISectionType section)
        {
            uiRightMenuTab.SelectTab((int)section);
        }
        public void ViewerCoreReady(bool state)
        {
            uiIntro.ViewerReady(state);
        }
        public void IntroState(bool state)
        {
            uiIntro.State(state);
        }

        #region Ambience

        /// <summary>
        /// The ambience methods below are direct forwards to the ambience panel, which keeps the
        /// light, volume and background state on screen.
        /// </summary>
        public void SetLightData(AmbienceLightData data)
        {
            uiAmbience.SetLightData(data);
        }
        public void AddVolumeProfile(VolumeProfile profile)
        {
            uiAmbience.AddVolumeProfile(profile);
        }
        public void SetLightColor(Color color)
        {
            uiAmbience.SetLightColor(color);
        }

        public void SetLightEulerAngles(Vector3 value)
        {
            uiAmbience.SetLightEulerAngles(value);
        }

        public void SetLightIntensity(float value)
        {
            uiAmbience.SetLightIntensity(value);
        }

        /// <summary>
        /// bgName, data and the optional volume profile override are passed on together, so the
        /// panel can show background, ambience values and profile in a single update.
        /// </summary>
        public void SetData(string bgName, AmbienceData data, VolumeProfile volumeProfileOverride)
        {
            uiAmbience.SetData(bgName, data, volumeProfileOverride);
        }

        /// <summary>
        /// Returns whatever the ambience panel currently holds, including edits the user made in
        /// the panel.
        /// </summary>
        public AmbienceData GetAmbienceData()
        {
            return uiAmbience.GetData();
        }

        public void AmbienceClear()
        {
            uiAmbience.Clear();
        }

        #endregion

        #region Animation
        /// <summary>
        /// ForEach here is the Sirenix extension on arrays. Every player found by
        /// AnimationPlayerMenusInit gets the same animator.
        /// </summary>
        public void SetAnimator(Animator animator)
        {
            uiAnimPlayers.ForEach((ui) => { ui.SetAnimator(animator); });
        }
        /// <summary>
        /// Clips from the character and clips from the project are kept as separate lists in each
        /// player, so the two methods are not interchangeable.
        /// </summary>
        public void SetClipsFromCharacter(List<AnimationClip> clips)
        {
            uiAnimPlayers.ForEach((ui) => { ui.SetClipsFromCharacter(clips); });
        }
        public void SetClipsFromProject(List<AnimationClip> clips)
        {
            uiAnimPlayers.ForEach((ui) => { ui.SetClipsFromProject(clips); });
        }
        /// <summary>
        /// The error text is shown in every player, not only the visible one.
        /// </summary>
        public void ErrorLoadingClips(string log)
        {
            uiAnimPlayers.ForEach((ui) => { ui.ErrorLoadingClips(log); });
        }
        /// <summary>
        /// The three emotion getters read only uiEmotion, the first menu found under the animation
        /// menu, even when other emotion menus exist.
        /// </summary>
        public string GetEmotionStr()
        {
            return uiEmotion.GetEmotion();
        }
        public string GetEmotionPhoneme()
        {
            return uiEmotion.GetPhoneme();
        }
        public float GetEmotionValue()
        {
            return uiEmotion.GetCoef();
        }
        /// <summary>
        /// The same list of names fills every emotion menu and the sequencer's value list, so all
        /// of them offer the same emotions.
        /// </summary>
        public void SetEmotionValues(string[] values)
        {

            uiEmotionMenus.ForEach((ui) => { ui.SetEmotionValues(values); });
            uiEmotionSequencerMenu.SetEnumsValue(values);
        }

        #endregion
        #region Asset Menu

        public void SetJsonSourceItems(string[] items, string selectedItem)
        {
            uiAsset.SetJsonSourceItems(items, selectedItem);
        }
        public void SetJsonSource(string value)
        {
            uiAsset.SetJsonSource(value);
        }

        /// <summary>
        /// Forwards to the asset panel's prefab source list.
        /// </summary>
        public void SetAssetSourceItems(string[] items, string selectedItem)
        {
            uiAsset.SetPrefabSourceItems(items, selectedItem);
        }

        public void SetAssetSource(string value)
        {
            uiAsset.SetAssetSource(value);
        }

        /// <summary>
        /// Updates both the admin menu and the asset panel, so the two always show the same NFT id.
        /// </summary>
        public void SetNftId(int nftId)
        {
            uiAdminMenu.SetNftId(nftId);
            uiAsset.ForceNftId(nftId);
        }

        public void SetServerAssetVersions(string[] version)
        {
            uiAsset.SetServerAssetVersions(version);
        }

        public void SetServerAssetVersion(string version)
        {
            uiAsset.SetServerAssetVersion(version);
        }

        public void SetCollections(string[] collections)
        {
            uiAsset.SetCollections(collections);
        }

        /// <summary>
        /// The admin, asset and calendar panels all receive the same collection, so a change of
        /// collection appears in all three at once.
        /// </summary>
        public void SetCollection(NFTGroup collection)
        {
            uiAdminMenu.SetCollection(collection);
            uiAsset.SetCollection(collection);
            uiCalendar.SetCollection(collection);
        }

        public void SetAsset(string key, string entryAddress)
        {
            uiAsset.SetAsset(key, entryAddress);
        }

        /// <summary>
        /// Clears the asset panel's selection by calling its SetNull.
        /// </summary>
        public void ResetAllAssets()
        {
            uiAsset.SetNull();
        }

        /// <summary>
        /// Returns the asset panel's current selection as string pairs, as set by SetAsset(key,
        /// entryAddress).
        /// </summary>
        public Dictionary<string, string> GetAssets()
        {
            return uiAsset.GetAssets();
        }
        public int GetCurrentNftIndex()
        {
            return uiAsset.GetCurrentNftIndex();
        }

        public void UnSupportedNftId(int nftId)
        {
        }
        #endregion
        #region Asset Settings Menu

        /// <summary>
        /// With null data the admin menu is given -1 as the NFT id. With data whose NftId is 42, it
        /// is given 42.
        /// </summary>
        public void SetAssetData(AssetData data)
        {
            uiAssetSetting.SetData(data);
            uiAdminMenu.SetNftId(data != null ? data.NftId : -1);
        }
        public void SetBlendShapesName(List<string> names)
        {
            uiAssetSetting.SetBlendShapesName(names);
        }
        public void SetBlendShapeOverride(Dictionary<string, float> data)
        {
            uiAssetSetting.SetBlendShapeOverride(data);
        }
        /// <summary>
        /// Passes both the collection-wide shader data and the per-material overrides, so the
        /// settings panel can show the two side by side.
        /// </summary>
        public void SetShaderShaderOverride(SolriBexShaderData collectionShaderData, Dictionary<Material, SolriBexShaderData> assetShaderData)
        {
            uiAssetSetting.SetShaderShaderOverride(collectionShaderData, assetShaderData);
        }
        public void SetInspectorAnimationFolder(string folder)
        {
            uiAssetSetting.SetAnimationFolder(folder);
        }
        public void SetInspectorOverrideClipList(List<AnimationClip> clips)
        {
            uiAssetSetting.SetOverrideClips(clips);
        }
        #endregion

        #region Settings
        /// <summary>
        /// The settings-menu methods only update what the panel displays. Changes the user makes
        /// there reach the owner through OnSetHDRState and the related callbacks wired in Init.
        /// </summary>
        public void SetAntiAliasingLevel(int level)
        {
            uiSetting.SetAntiAliasingLevel(level);
        }
        public void SetHDRState(bool state)
        {
            uiSetting.SetHDRState(state);
        }

        public void SetQualityLevels(string[] levels)
        {
            uiSetting.SetQualityLevels(levels);
        }
        public void SetQualityLevel(string level)
        {
            uiSetting.SetQualityLevel(level);
        }
        #endregion
        #region Viewer Camera

        /// <summary>
        /// The viewer camera's background color is shown in the ambience panel, not in the camera
        /// panel.
        /// </summary>
        public void SetViewerCameraBackgroundColor(Color color)
        {
            uiAmbience.SetCameraBackgroundColor(color);
        }

        public void RefreshViewerCameraSetting()
        {
            uiCamera.RefreshSetting();
        }

        /// <summary>
        /// Camera data is supplied per view type, so each view keeps its own values inside the
        /// camera panel.
        /// </summary>
        public void SetViewerCameraData(CameraViewType view, CollectionCameraData data)
        {
            uiCamera.SetCameraData(view, data);
        }

        public void SelectViewerCameraView(CameraViewType view)
        {
            uiCamera.SelectCameraView(view);
        }

        /// <summary>
        /// Reads the zoom value the camera panel holds for the given view.
        /// </summary>
        public float GetViewerCameraZoomValue(CameraViewType view)
        {
            return uiCamera.GetZoomValue(view);
        }

        public void ViewerCameraState(bool state)
        {
            uiCamera.State(state);
        }
        #endregion

        #region Dojo Camera
        public void SetDojoCameraData(CollectionData data)
        {
            uiDojoCamSetting.SetCollectionData(data);
        }
        public CollectionData GetDojoCameraData()
        {
            return uiDojoCamSetting.GetCollectionData();
        }
        /// <summary>
        /// Passes true to the dojo menu's SetDefaultValues.
        /// </summary>
        public void SetDojoCameraToDefault()
        {
            uiDojoCamSetting.SetDefaultValues(true);
        }
        public void SetDojoCameraState(bool state)
        {
            uiDojoCamSetting.SetDojoCamState(state);
        }
        #endregion

        #region Collection Present
        public void SetCollectionData(CollectionData data)
        {
            uiCollection.SetData(data);
        }
        public CollectionData GetUiCollectionData()
        {
            return uiCollection.GetData();
        }
        #endregion

        #region UserLogin
        /// <summary>
        /// The admin menu, intro and user-info panels are all given the user's name and access
        /// level.
        /// </summary>
        public void SetUser(string userName, UserAccess userAccess)
        {
            uiAdminMenu.SetUser(userName, userAccess);
            uiIntro.SetUser(userName, userAccess);
            uiUserInfo.SetUser(userName, userAccess);
        }
        /// <summary>
        /// The version string is shown both on the intro screen and in the top bar.
        /// </summary>
        public void SetViewerVersion(string version)
        {
            uiIntro.SetVersion(version);
            uiTopBar.SetVersion(version);
        }
        public void SetGitBranchName(string name)
        {
            uiTopBar.SetGitBranchName(name);
        }
        /// <summary>
        /// Shows a single "OK" button with no callback; the second button label and both actions
        /// are null.
        /// </summary>
        public void Prompt(string title, string message)
        {
            uiPrompt.Init(title, message, "OK", null, null, null);
        }
        /// <summary>
        /// Only the first button label is required. Leaving btn2Label null gives the prompt the
        /// same second-button arguments as the two-argument overload.
        /// </summary>
        public void Prompt(string title, string message, string btn1Label, Action onPressedBtn1 = null, string btn2Label = null, Action onPressedBtn2 = null)
        {
            uiPrompt.Init(title, message, btn1Label, onPressedBtn1, btn2Label, onPressedBtn2);
        }
        public void SetTotalLocalNFT(int totalNFT)
        {
            uiAdminMenu.SetTotalLocalNft(totalNFT);
        }
        public void SetAdminNftId(int nftId)
        {
            uiAdminMenu.SetNftId(nftId);
        }
        public void SetJsonUploadStatus(UpdateStatus status, string message)
        {
            uiAdminMenu.SetJsonUploadStatus(status, message);
        }
        public void SetUserCredential(string username, string password)
        {
            uiUserLogin.SetCredential(username, password);
        }
        public void CloseLogin()
        {
            uiUserLogin.Close();
        }
        public void UserLoginOpen()
        {
            uiUserLogin.Open();
        }
        /// <summary>
        /// Destroys the login panel's GameObject. Afterwards uiUserLogin compares equal to null
        /// under Unity's object equality.
        /// </summary>
        public void DestroyLogin()
        {
            Destroy(uiUserLogin.gameObject);
        }
        /// <summary>
        /// Only switches the user-info panel to its logged-out state; the login panel is not
        /// reopened here.
        /// </summary>
        public void UserLogout()
        {
            uiUserInfo.IsLogged(false);
        }
        #endregion
        #region ServerData
        public void SetServerSource(string serverSource)
        {
            uiServerData.SetSource(serverSource);
        }
        public void ServerDataClear()
        {
            uiServerData.Clear();
        }
        public void ServerSetUrl(string url)
        {
            uiServerData.SetUrl(url);
        }
        public void ServerLoadingProgress(string description, float progress)
        {
            uiServerData.LoadingProgress(description, progress);
        }
        public void ServerJsonDownloaded(string json)
        {
            uiServerData.JsonDownloaded(json);
        }
        /// <summary>
        /// The sprite is shown in the server data panel.
        /// </summary>
        public void OpenSeaPictureDownloaded(Sprite sprite)
        {
            uiServerData.PictureDownloaded(sprite);
        }
        /// <summary>
        /// Server loading errors are shown on the loading overlay, not in the server data panel.
        /// </summary>
        public void ServerLoadingError(string log)
        {
            uiNowLoading.Error(log);
        }
        #endregion

        #region NowLoading
        public void NowLoadingOpen(string log)
        {
            uiNowLoading.Open(log);
        }
        public void NowLoadingClose(string log)
        {
            uiNowLoading.Close(log);
        }
        /// <summary>
        /// Unity's bool conversion is false for a null or destroyed component, so progress reports
        /// that arrive before Init assigns uiNowLoading are ignored.
        /// </summary>
        public void NowLoadingProgress(string description, float progress)
        {
            if (!uiNowLoading) return;
            uiNowLoading.Progress(description, progress);
        }
        public void NowLoadingError(string log)
        {
            uiNowLoading.Error(log);
        }
        #endregion
        #region Calendar
        public void OpenCalendar()
        {
        }

        /// <summary>
        /// lastUpdate is passed to the calendar together with the pre-order list.
        /// </summary>
        public void SetCalendar(PreOrderData[] datas, DateTime lastUpdate)
        {
            uiCalendar.SetPreOrderData(datas, lastUpdate);
        }
        /// <summary>
        /// The pre-order total goes to both the calendar and the recording studio.
        /// </summary>
        public void SetTotalPreOrder(int totalPreOrder)
        {
            uiCalendar.SetTotalPreOrder(totalPreOrder);
            uiRecordingStudio.SetTotalPreOrder(totalPreOrder);
        }
        #endregion
        #region Character Builder
        /// <summary>
        /// The three Character Builder methods set the widget to in-progress, complete or error.
        /// The detailed progress panel is opened from the widget's own toggle.
        /// </summary>
        public void CharacterBuilderProgressStart()
        {
            uiCharacterBuilderProgressWidget.SetStatusInProgress();
        }
        public void CharacterBuilderProcessComplete()
        {
            uiCharacterBuilderProgressWidget.SetStatusComplete();
        }
        public void CharacterBuilderProgressError()
        {
            uiCharacterBuilderProgressWidget.SetStatusError();
        }
        #endregion

        #region CharacterPreset
        public void CharacterPresetSetName(string presetName)
        {
            uiCharacterPreset.SetPresetName(presetName);
        }
        /// <summary>
        /// Tells the preset panel whether the current preset name already exists.
        /// </summary>
        public void CharacterPresetExists(bool exists)
        {
            uiCharacterPreset.Exists(exists);
        }
        public void CharacterPresetEnabled(bool state)
        {
            uiCharacterPreset.Enabled(state);
        }
        #endregion
        #region RecordingStudio
        public void SetRecordingStudioPresetList(List<string> presets)
        {
            uiRecordingStudio.SetPresetList(presets);
        }
        public void SetRecordingStudioData(RecordStudioData data)
        {
            uiRecordingStudio.SetData(data);
        }

        /// <summary>
        /// Returns the preview panel's render gate rectangle.
        /// </summary>
        public RectTransform GetRenderGateTransform()
        {
            return uiRecordingStudioPreview.GetRenderGateTransform();
        }

        /// <summary>
        /// Passing true hides the top bar, asset panel, right menu and camera panel and puts the
        /// preview into render mode. Passing false shows them again and leaves render mode. Each
        /// panel gets the opposite of state, except the preview, which gets state itself.
        /// </summary>
        public void RenderSequenceState(bool state)
        {
            uiTopBar.State(!state);
            uiAsset.State(!state);
            uiRightMenu.State(!state);
            uiRecordingStudioPreview.RenderState(state);
            uiCamera.State(!state);
        }
        #endregion

        /// <summary>
        /// The caller's onColorEdit is handed to the shared picker, which reports the chosen color
        /// through it.
        /// </summary>
        void OpenColorPicker(Color color, Action<Color> onColorEdit)
        {
            uiColorPicker.Open(color, onColorEdit);
        }

        /// <summary>
        /// Turns this whole GameObject, and with it every child panel, on or off.
        /// </summary>
        public void State(bool state)
        {
            gameObject.SetActive(state);
        }
    }
}
