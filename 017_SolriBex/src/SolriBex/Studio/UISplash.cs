/*
 * Shows the splash menu at once; when its tween finishes, it waits 0.3 seconds, hides the menu,
 * waits another tween duration, and then raises OnSplashComplete.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace SolriBex.Studio
{
    public class UISplash : UIResponsiveMenu
    {
        public Action OnSplashComplete;
        [SerializeField]
        private DOTweenAnimation tweenAnimation;

        public override void Initialize()
        {
            ShowMenu();
            tweenAnimation.onComplete.AddListener(async () =>
            {
                await UniTask.WaitForSeconds(0.3f);

                Debug.Log("Splash Complete");

                HideMenu();

                await UniTask.WaitForSeconds(tweenAnimation.duration);

                OnSplashComplete?.Invoke();
            });

            base.Initialize();
        }
    }
}
