/*
 * Runs a sliding avatar panel. The open and close buttons slide the panel with a DOTween tween.
 * RefreshAvatarList fills a pooled list of UIAvatarDetail items from a BytesDataResponse, and each
 * item reports its index through OnAvatarSelected, whose handler from Initialize deselects the
 * others. Initialize must run before the first refresh.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UIAvatarMenu : UIResponsiveMenu
    {
        [SerializeField] private Button btnOpen;
        [SerializeField] private Button btnClose;
        [SerializeField] private Transform avatarListParent;
        [SerializeField] private RectTransform panel;
        [SerializeField] private UIAvatarDetail avatarDetailPrefab;

        [SerializeField] private float duration;

        [SerializeField] private UIResponsiveMenu widgetFreeTrial;
        [SerializeField] private UIResponsiveMenu bannerFreeTrial;

        // BUTTON BUY
        [SerializeField] private Button btnBuyNow;

        public Action OnOpen, OnClose, OnBuy;

        public Action<int> OnAvatarSelected;

        private readonly List<UIAvatarDetail> _avatarDetails = new();

        private Tweener panelTweenProcess;

        public override void Initialize()
        {
            base.Initialize();
            widgetFreeTrial.Initialize();
            bannerFreeTrial.Initialize();

            btnOpen.onClick.AddListener(ShowAvatarMenu);
            btnClose.onClick.AddListener(HideAvatarMenu);
            btnBuyNow.onClick.AddListener(() => { OnBuy?.Invoke(); });

            // Item clicks reach this handler along with any outside subscribers. For example,
            // index 2 deselects items 0, 1, 3 and up and leaves item 2 as it is.
            OnAvatarSelected += index =>
            {
                for (var i = 0; i < _avatarDetails.Count; i++)
                {
                    if (i != index)
                        _avatarDetails[i].Deselect();
                }
            };
        }

        public void ShowAvatarMenu()
        {
            ShowMenu();

            // Killing the running tween stops a half-finished hide from fighting this slide, and
            // because DOTween skips OnComplete on a kill, that hide's HideMenu call is dropped.
            if (panelTweenProcess != null)
                panelTweenProcess.Kill();

            panelTweenProcess = panel.DOAnchorPosX(0, duration).SetEase(Ease.OutBack);
            OnOpen?.Invoke();
            // This is set after OnOpen, so OnOpen handlers still see the earlier _isHide value.
            _isHide = false;
        }

        public void HideAvatarMenu()
        {
            if (panelTweenProcess != null)
                panelTweenProcess.Kill();

            // Slides left by the panel's own width and calls HideMenu only once the slide ends, so
            // the panel stays visible while it moves.
            panelTweenProcess = panel.DOAnchorPosX(-panel.sizeDelta.x, duration).SetEase(Ease.OutBack)
                .OnComplete(() => HideMenu());
            _isHide = true;
            OnClose?.Invoke();
        }

        public void RefreshAvatarList(BytesDataResponse response, int defaultByteId)
        {
            // Items are pooled: all are hidden, the first Bytes.Count are reused and others added.
            // With 5 pooled and 3 bytes, items 3 and 4 stay hidden rather than destroyed.
            foreach (var avatarDetail in _avatarDetails)
                avatarDetail.gameObject.SetActive(false);

            for (var i = 0; i < response.Bytes.Count; i++)
            {
                UIAvatarDetail avatarDetail;
                if (i < _avatarDetails.Count)
                {
                    avatarDetail = _avatarDetails[i];
                    avatarDetail.gameObject.SetActive(true);
                }
                else
                {
                    avatarDetail = Instantiate(avatarDetailPrefab, avatarListParent);
                    _avatarDetails.Add(avatarDetail);
                }

                // Reused items are always deselected unless they match defaultByteId, so no stale
                // highlight survives a refresh.
                if (response.Bytes[i].ByteData.ByteId == defaultByteId)
                    avatarDetail.SelectWithNotify(false);
                else
                    avatarDetail.Deselect();

                var index = i;
                // The lambda reads OnAvatarSelected at click time, so handlers added after the
                // refresh are still reached.
                avatarDetail.OnSelect = () => { OnAvatarSelected?.Invoke(index); };
                avatarDetail.Initialize();
                avatarDetail.SetupAvatar(response.Bytes[i]);
            }
        }

        internal void ShowFreeTrial()
        {
            widgetFreeTrial.ShowMenu();
        }

        internal void HideFreeTrial()
        {
            widgetFreeTrial.HideMenu();
        }

        internal void ShowBannerFreeTrial()
        {
            bannerFreeTrial.ShowMenu();
        }

        internal void HideBannerFreeTrial()
        {
            bannerFreeTrial.HideMenu();
        }
    }
}
