/*
 * Turns tracking, smoothing, idle-animation and frame-rate controls into public events, and
 * rebuilds a selectable list of idle animations. Initialize wires the controls and sets
 * _initialized, and RefreshSettings waits for that flag before copying saved UserSettings into the
 * controls. The frame rate is chosen by stepping an index through a fixed list. The idle-animation
 * panel is expanded or collapsed through UIReactiveHide, opposite to the hand-tracking setting.
 */
#nullable enable
using SolriBex.Studio.Domain;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using ZalroVia;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UISettingsMenu : UIResponsiveMenu
    {
        public System.Action<bool> OnMenuShown;
        public System.Action<bool> OnFaceTrackingToggled;
        public System.Action<bool> OnEyeLipsTrackingToggled;
        public System.Action<bool> OnHandTrackingToggled;
        public System.Action<bool> OnVirtualCameraToggled;
        public System.Action<bool> OnIdleAnimationToggled;
        public System.Action<bool> OnHighSmoothingToggled;
        public System.Action<int> OnTargetFPSChanged;
        public System.Action<int> OnAnimationSelected;

        [SerializeField] private UIReactiveHide animationsParent;
        [SerializeField] private Transform widgetAnimationList;
        [SerializeField] private UIToggleGroup toggleGroupAnimation;
        [SerializeField] private GameObject prefabAnimation;
        [SerializeField] private Button closeButton;
        [SerializeField] private Toggle toggleFaceTracking;
        [SerializeField] private Toggle toggleEyesLipsTracking;
        [SerializeField] private Toggle toggleHandTracking;
        [SerializeField] private Toggle toggleIdleAnimation;

        [Header("FPS Settings")]
        [SerializeField] private Button btnNext;
        [SerializeField] private Button btnPrev;
        [SerializeField] private TextMeshProUGUI textFPS;

        [Header("Smoothing Settings")]
        [SerializeField] private Toggle toggleSmoothness;

        /// <summary>
        /// Selectable target frame rates in stepping order; currentIndex points into this list.
        /// </summary>
        private List<int> options = new List<int>()
        {
            30, 45, 60
        };

        private int currentIndex;
        private bool _initialized;

        /// <summary>
        /// Waits until Initialize has wired the listeners. Assigning isOn fires onValueChanged only
        /// when the value differs, so any toggle that changes raises its event through those
        /// handlers. currentIndex comes from IndexOf, so a saved 45 gives 1.
        /// </summary>
        public async void RefreshSettings(SolriBex.Studio.Domain.UserSettings userSettings)
        {
            await UniTask.WaitUntil(() => _initialized);

            toggleFaceTracking.isOn = userSettings.FaceTrackingActive;
            toggleEyesLipsTracking.isOn = userSettings.EyesAndLipsTrackingActive;
            toggleHandTracking.isOn = userSettings.HandTrackingActive;
            toggleIdleAnimation.isOn = !userSettings.HandTrackingActive;
            toggleSmoothness.isOn = userSettings.HighSmoothness;
            currentIndex = options.IndexOf(userSettings.TargetFPS);

            SetInteractibleAnimList(!userSettings.HandTrackingActive);
            // The animations panel is shown only when hand tracking is off, matching the idle
            // toggle set above.
            animationsParent.ShowDelay(!userSettings.HandTrackingActive);
            UpdateDisplayFPS();
        }

        /// <summary>
        /// Rebuilds the list from scratch on each call: old children are destroyed and one prefab
        /// instance is made per clip, labelled from 1. Three clips, for example, give "Idle
        /// Animation #1" to "#3".
        /// </summary>
        public void RefreshAnimationList(List<WeightedClipTransition> clipTransitions)
        {
            widgetAnimationList.DestroyAllChild();

            var toggles = new List<Toggle>();
            var clipTransitionsC = clipTransitions.Count;
            Debug.Log("clipTransitionsC: " + clipTransitionsC);
            for (int i = 0; i < clipTransitionsC; i++)
            {
                var clipTransition = clipTransitions[i];

                var uiDetail = Instantiate(prefabAnimation, widgetAnimationList).GetComponent<UIAnimationDetail>();

                // Copying i into a local gives each callback its own index; capturing the loop
                // variable would make every entry report its final value.
                var indexCache = i;
                uiDetail.SetInfo($"Idle Animation #{i + 1}", () => { OnAnimationSelected?.Invoke(indexCache); });
                Debug.Log("clipTransition: " + uiDetail.ToggleAnimation?.ToString());
                toggleGroupAnimation.Group.RegisterToggle(uiDetail.ToggleAnimation);
                toggles.Add(uiDetail.ToggleAnimation);
            }
            // Clears the selection after registering, so no animation starts out selected.
            toggleGroupAnimation.Group.SetAllTogglesOff(true);
            toggleGroupAnimation.SetToggles(toggles);
        }

        /// <summary>
        /// Existing listeners are removed before new ones are added, so repeated calls do not stack
        /// handlers. Setting _initialized last releases any RefreshSettings call waiting on it.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            closeButton.onClick.RemoveAllListeners();
            toggleFaceTracking.onValueChanged.RemoveAllListeners();
            toggleHandTracking.onValueChanged.RemoveAllListeners();
            toggleIdleAnimation.onValueChanged.RemoveAllListeners();
            toggleEyesLipsTracking.onValueChanged.RemoveAllListeners();
            toggleSmoothness.onValueChanged.RemoveAllListeners();
            btnNext.onClick.RemoveAllListeners();
            btnPrev.onClick.RemoveAllListeners();

            closeButton.onClick.AddListener(() => { ShowSettingMenu(false); });
            toggleFaceTracking.onValueChanged.AddListener(ToggleFaceTracking);
            toggleHandTracking.onValueChanged.AddListener(ToggleHandTracking);
            toggleIdleAnimation.onValueChanged.AddListener(ToggleIdleAnimation);
            toggleEyesLipsTracking.onValueChanged.AddListener(ToggleEyesLipTracking);
            toggleSmoothness.onValueChanged.AddListener(ToggleSmoothness);
            btnNext.onClick.AddListener(OnNextFPS);
            btnPrev.onClick.AddListener(OnPrevFPS);

            _initialized = true;
        }

        /// <summary>
        /// OnMenuShown is raised after the show or hide starts, with the same flag.
        /// </summary>
        public void ShowSettingMenu(bool isEnabled)
        {
            if (isEnabled)
                ShowMenu();
            else
                HideMenu();
            OnMenuShown?.Invoke(isEnabled);
        }

        public void SetInteractibleAnimList(bool isInteractible)
        {
        }

        public void SetInteractibleAnimList(SolriBex.Studio.Domain.UserSettings settings)
        {
            SetInteractibleAnimList(!settings.HandTrackingActive);
        }

        /// <summary>
        /// Returns early when the hand-tracking toggle already holds the same state as val.
        /// Otherwise it tints this toggle, using one colour for every state so hover and press
        /// leave it unchanged. It then raises OnIdleAnimationToggled and expands the animation
        /// panel when val is true, collapsing it when false.
        /// </summary>
        private void ToggleIdleAnimation(bool val)
        {
            Debug.Log("ToggleIdleAnimation.isOn: " + toggleHandTracking.isOn + " = " + val);
            if (toggleHandTracking.isOn == val)
                return;

            ColorUtility.TryParseHtmlString(val ? "#5C81E6" : "#FFFFFF", out var color);

            toggleIdleAnimation.colors = new ColorBlock()
            {
                normalColor = color,
                highlightedColor = color,
                pressedColor = color,
                selectedColor = color,
                disabledColor = color,
                colorMultiplier = 1f,
                fadeDuration = 0.1f
            };

            OnIdleAnimationToggled?.Invoke(val);

            SetInteractibleAnimList(!val);
            animationsParent.ShowDelay(val);
        }

        /// <summary>
        /// Applies the same two-colour tint as the idle toggle and raises OnHandTrackingToggled,
        /// but leaves the animation panel alone.
        /// </summary>
        private void ToggleHandTracking(bool val)
        {
            ColorUtility.TryParseHtmlString(val ? "#5C81E6" : "#FFFFFF", out var color);

            toggleHandTracking.colors = new ColorBlock()
            {
                normalColor = color,
                highlightedColor = color,
                pressedColor = color,
                selectedColor = color,
                disabledColor = color,
                colorMultiplier = 1f,
                fadeDuration = 0.1f
            };

            OnHandTrackingToggled?.Invoke(val);
        }

        private void ToggleEyesLipTracking(bool val)
        {
            OnEyeLipsTrackingToggled?.Invoke(val);
        }

        private void ToggleFaceTracking(bool val)
        {
            OnFaceTrackingToggled?.Invoke(val);
        }

        private void ToggleSmoothness(bool val)
        {
            OnHighSmoothingToggled?.Invoke(val);
        }

        /// <summary>
        /// Steps forward with wrap-around, so index 1 (45) becomes 2 (60). UpdateDisplayFPS then
        /// disables the next button at the last entry.
        /// </summary>
        private void OnNextFPS()
        {
            currentIndex = (currentIndex + 1) % options.Count;
            UpdateDisplayFPS();
        }

        /// <summary>
        /// Steps back one entry, so 2 (60) gives 1 (45). The prev button is disabled at index 0.
        /// </summary>
        private void OnPrevFPS()
        {
            currentIndex = (currentIndex - 1) % options.Count;
            UpdateDisplayFPS();
        }

        /// <summary>
        /// Button states follow the index: at 0 only next is enabled, and at 2 only prev. Every
        /// call raises OnTargetFPSChanged with the displayed rate, including calls made from
        /// RefreshSettings.
        /// </summary>
        private void UpdateDisplayFPS()
        {
            btnNext.interactable = !(currentIndex == options.Count - 1);
            btnPrev.interactable = currentIndex != 0;

            var selectedFPS = options[currentIndex];
            textFPS.SetText(selectedFPS.ToString());
            OnTargetFPSChanged?.Invoke(selectedFPS);
        }
    }
}
