/*
 * Slides a loading panel into view and out again with DOTween and shows progress text and a
 * slider. Initialize must run before HideLoading. Otherwise screenHeight is 0 and the hide tween
 * targets Y 0.
 */
using System;
using System.Data.SqlTypes;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UILoadingScreen : MonoBehaviour
    {
        public Action OnShowLoading;
        public Action OnHideLoading;
        
        [SerializeField] private RectTransform loadingpanel;
        [SerializeField] private TextMeshProUGUI txtProcessInfo;
        [SerializeField] private TextMeshProUGUI txtProcessPercentage;
        [SerializeField] private Slider sliderProcess;
        
        [SerializeField] private float duration;

        private TweenerCore<Vector3, Vector3, VectorOptions> panelTweenProcess;
        private float screenHeight;

        public void Initialize()
        {
            screenHeight = Screen.height;
        }

        public void ShowLoading()
        {
            // Killing the running tween first stops a show and a hide from fighting over the
            // panel's position.
            if(panelTweenProcess != null) panelTweenProcess.Kill();
            
            gameObject.SetActive(true);
            panelTweenProcess = loadingpanel.DOLocalMoveY(0f, duration).SetEase(Ease.OutQuad);
            OnShowLoading?.Invoke();
        }

        public void HideLoading()
        {
            if(panelTweenProcess != null) panelTweenProcess.Kill();
            // The panel moves up to twice the screen height. The object is deactivated only when
            // the tween completes, so a ShowLoading during the slide kills the tween and the
            // object stays active.
            panelTweenProcess = loadingpanel.DOLocalMoveY(screenHeight * 2f, duration).SetEase(Ease.OutQuad).OnComplete(
                () =>
                {
                    gameObject.SetActive(false);
                });
            OnHideLoading?.Invoke();
        }

        public void SetProcessInfo(string info)
        {
            txtProcessInfo.text = info;
        }

        public void SetProcessPercentage(float percentage)
        {
            // Takes a value from 0 to 100. For example, 42.6 sets the slider to 0.426, and F0
            // rounds the text to "Loading - 43%".
            sliderProcess.value = percentage/100f;
            txtProcessPercentage.text = $"Loading - {percentage:F0}%";
        }

        public void TestShowLoading()
        {
            ShowLoading();
        }

        public void TestHideLoading()
        {
            HideLoading();
        }

        public void TestInit()
        {
            Initialize();
        }
    }
}
