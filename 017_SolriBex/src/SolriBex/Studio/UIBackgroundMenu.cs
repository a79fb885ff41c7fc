/*
 * Runs a sliding background panel with tabs, image lists (presets and uploads) and colour lists
 * (presets and recent). Each list is a pool of detail items filled by a Refresh method, and each
 * item reports its index through a selection Action. Handlers added in Initialize keep one
 * highlight across each pair: a background preset clears every upload and vice versa, and a colour
 * preset clears every recent colour and vice versa. Initialize has to run before any Refresh,
 * because Refresh captures the selection Action as it stands at that moment.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UIBackgroundMenu : UIResponsiveMenu
    {
        [Serializable]
        public class UITabMenu
        {
            public string tabName;
            public Button tabButton;
            public GameObject tabMenuObject;

            /// <summary>
            /// This exposes the button's click event so Initialize can attach listeners.
            /// </summary>
            public Button.ButtonClickedEvent OnClick => tabButton.onClick;

            public void SetActive(bool isActive)
            {
                // The shown tab's button is made non-interactable, so clicking the current tab
                // cannot fire it again.
                tabButton.interactable = !isActive;
                tabMenuObject.SetActive(isActive);
            }
        }

        [SerializeField] private Button btnOpen;
        [SerializeField] private Button btnClose;
        [SerializeField] private RectTransform panel;

        [SerializeField] private UITabMenu[] tabButtons;

        [SerializeField] private UIBackgroundDetail backgroundDetailPrefab;

        [SerializeField] private Button btnUploadTop, btnUploadBottom;
        [SerializeField] private Transform imagePresetParent, imageUploadedParent;

        [SerializeField] private UIColorDetail colorDetailPrefab;
        [SerializeField] private Button btnColorPicker;

        [SerializeField] private Transform colorPresetParent, colorChromaParent, colorRecentParent;

        [SerializeField] private float duration;

        public Action OnOpen, OnClose;

        public Action OnUploadImage;
        public Action<bool> OnColorPick;

        public Action<int, string> OnMenuChanged;
        public Action<int> OnBackgroundPresetSelected, OnUploadedBackgroundSelected;
        public Action<int> OnColorPresetSelected, OnRecentColorSelected;


        private readonly List<UIBackgroundDetail> _backgroundDetails = new();
        private readonly List<UIBackgroundDetail> _uploadedDetails = new();
        private readonly List<UIColorDetail> _colorDetails = new();
        private readonly List<UIColorDetail> _recentColorDetails = new();
        
        /// <summary>
        /// Sprites are keyed by Texture2D reference, so a texture passed again in a later refresh
        /// reuses its sprite. Entries are not removed in this class.
        /// </summary>
        private readonly Dictionary<Texture2D, Sprite> _spriteCache = new ();

        private Tweener panelTweenProcess;
        private bool _colorPickedActive;

        public override void Initialize()
        {
            base.Initialize();
            btnOpen.onClick.AddListener(ShowBackgroundMenu);
            btnClose.onClick.AddListener(HideBackgroundMenu);

            // A tab click first switches the visible tab, then reports its index and tabName.
            for (var i = 0; i < tabButtons.Length; i++)
            {
                var index = i;
                tabButtons[i].OnClick.AddListener(() =>
                {
                    ShowTabMenu(index);
                    OnMenuChanged?.Invoke(index, tabButtons[index].tabName);
                });
            }

            btnColorPicker?.onClick.AddListener(() =>
            {
                // Starts false, so the first click sends true and each click after that flips the
                // value.
                _colorPickedActive = !_colorPickedActive;
                OnColorPick?.Invoke(_colorPickedActive);
            });

            btnUploadTop.onClick.AddListener(() => { OnUploadImage?.Invoke(); });
            btnUploadBottom.onClick.AddListener(() => { OnUploadImage?.Invoke(); });

            // Each index is local to its own list. For example, preset 1 clears all uploads and
            // presets 0, 2 and up.
            OnBackgroundPresetSelected += index =>
            {
                foreach (var d in _uploadedDetails) d.Deselect();

                for (var i = 0; i < _backgroundDetails.Count; i++)
                {
                    if (i != index)
                        _backgroundDetails[i].Deselect();
                }
            };
            
            OnUploadedBackgroundSelected += index =>
            {
                foreach (var d in _backgroundDetails) d.Deselect();

                for (var i = 0; i < _uploadedDetails.Count; i++)
                {
                    if (i != index)
                        _uploadedDetails[i].Deselect();
                }
            };

            OnColorPresetSelected += index =>
            {
                foreach (var d in _recentColorDetails)
                    d.Deselect();

                for (var i = 0; i < _colorDetails.Count; i++)
                {
                    if (i != index)
                        _colorDetails[i].Deselect();
                }
            };

            OnRecentColorSelected += index =>
            {
                foreach (var d in _colorDetails)
                    d.Deselect();

                for (var i = 0; i < _recentColorDetails.Count; i++)
                {
                    if (i != index)
                        _recentColorDetails[i].Deselect();
                }
            };
        }

        public void ShowTabMenu(int index)
        {
            // Indexes past the end are ignored. A negative index matches no tab, so every tab gets
            // hidden.
            if (index >= tabButtons.Length) return;
            for (var i = 0; i < tabButtons.Length; i++)
                tabButtons[i].SetActive(i == index);
        }

        public void ShowBackgroundMenu()
        {
            ShowMenu();

            // The previous tween is killed; DOTween then skips its OnComplete, so a half-finished
            // hide will not call HideMenu after the panel reopens.
            if (panelTweenProcess != null)
                panelTweenProcess.Kill();

            panelTweenProcess = panel.DOAnchorPosX(0, duration).SetEase(Ease.OutBack);
            // Unlike the avatar menu, _isHide is cleared before OnOpen runs.
            _isHide = false;
            OnOpen?.Invoke();
        }

        public void HideBackgroundMenu()
        {
            if (panelTweenProcess != null)
                panelTweenProcess.Kill();

            // Slides by plus the panel width, the opposite direction from the avatar menu, and
            // calls HideMenu only after the slide ends.
            panelTweenProcess = panel.DOAnchorPosX(panel.sizeDelta.x, duration).SetEase(Ease.OutBack)
                .OnComplete(() => HideMenu());
            _isHide = true;
            OnClose?.Invoke();
        }

        public void RefreshBackgroundPresets(Texture2D[] response)
        {
            RefreshBackground(imagePresetParent, _backgroundDetails, response, OnBackgroundPresetSelected);
        }

        public void RefreshUploadedBackground(Texture2D[] response)
        {
            RefreshBackground(imageUploadedParent, _uploadedDetails, response, OnUploadedBackgroundSelected);
        }

        public void RefreshColorPresets(string[] colors)
        {
            RefreshColor(colorPresetParent, _colorDetails, colors, OnColorPresetSelected);
        }

        public void RefreshRecentColors(string[] colors)
        {
            RefreshColor(colorRecentParent, _recentColorDetails, colors, OnRecentColorSelected);
        }

        /// <summary>
        /// This appends a new item without pooling. Its index is its position in
        /// _recentColorDetails, counting any entries a refresh has hidden, and the lambda reads
        /// OnRecentColorSelected at click time.
        /// </summary>
        public void AddRecentColor(Color color)
        {
            var detail = Instantiate(colorDetailPrefab, colorRecentParent);
            _recentColorDetails.Add(detail);
            
            var index = _recentColorDetails.Count - 1;
            detail.OnSelect = () => { OnRecentColorSelected?.Invoke(index); };
            detail.Initialize();
            detail.Setup(color);
        }

        /// <summary>
        /// The callback is the delegate value when this is called, so handlers added to the event
        /// later reach these items only after the next refresh.
        /// </summary>
        private void RefreshBackground(Transform parent, List<UIBackgroundDetail> list, Texture2D[] response,
            Action<int> callback)
        {
            // All items are hidden first; the first response.Length are reused and shown, and only
            // shortfalls are instantiated.
            foreach (var backgroundDetail in list)
                backgroundDetail.gameObject.SetActive(false);

            for (var i = 0; i < response.Length; i++)
            {
                UIBackgroundDetail backgroundDetail;
                if (i < list.Count)
                {
                    backgroundDetail = list[i];
                    backgroundDetail.gameObject.SetActive(true);
                }
                else
                {
                    backgroundDetail = Instantiate(backgroundDetailPrefab, parent);
                    list.Add(backgroundDetail);
                }

                if (!_spriteCache.TryGetValue(response[i], out var sprite))
                {
                    // Covers the whole texture with a centred pivot at 100 pixels per unit,
                    // extrusion 1 and a full-rect mesh.
                    sprite = Sprite.Create(response[i],
                      new Rect(0f, 0f, response[i].width, response[i].height),
                      new Vector2(0.5f, 0.5f), 100, 1, SpriteMeshType.FullRect);
                    _spriteCache[response[i]] = sprite;
                }

                var index = i;
                // Copying i gives each lambda its own index.
                backgroundDetail.OnSelect = () => { callback?.Invoke(index); };
                backgroundDetail.Initialize();
                backgroundDetail.Setup(sprite);
            }
        }

        /// <summary>
        /// Uses the same pooling and callback capture as RefreshBackground, but for colour strings.
        /// </summary>
        private void RefreshColor(Transform parent, List<UIColorDetail> list, string[] colors, Action<int> callback)
        {
            foreach (var colorDetail in list)
                colorDetail.gameObject.SetActive(false);

            for (var i = 0; i < colors.Length; i++)
            {
                UIColorDetail colorDetail;
                if (i < list.Count)
                {
                    colorDetail = list[i];
                    colorDetail.gameObject.SetActive(true);
                }
                else
                {
                    colorDetail = Instantiate(colorDetailPrefab, parent);
                    list.Add(colorDetail);
                }

                var index = i;
                colorDetail.OnSelect = () => { callback?.Invoke(index); };
                colorDetail.Initialize();
                colorDetail.Setup(colors[i]);
            }
        }
    }
}
