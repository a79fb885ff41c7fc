/*
 * Forwards the tutorial's open, close and redirect buttons to its Action callbacks; on close it
 * also pauses every video player found under it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UITutorialMenu : MonoBehaviour
    {
        public Action OnOpen;
        public Action OnClose;
        public Action OnRedirectObs;

        [SerializeField] private Button btnOpen;
        [SerializeField] private Button btnClose;
        [SerializeField] private Button btnRedirectObs;

        private List<UIVideoPlayer> videoPlayers = new List<UIVideoPlayer>();

        public void Initialize()
        {
            // Inactive children are included, but the list is built once here, so players added
            // later are not paused on close.
            videoPlayers = new List<UIVideoPlayer>(GetComponentsInChildren<UIVideoPlayer>(true));

            btnOpen.onClick.AddListener(() =>
            {
                OnOpen?.Invoke();
            });

            btnClose.onClick.AddListener(() =>
            {
                OnClose?.Invoke();

                foreach (UIVideoPlayer player in videoPlayers)
                {
                    player.OnClickPauseVideo();
                }
            });

            btnRedirectObs.onClick.AddListener(() =>
            {
                OnRedirectObs?.Invoke();
            });
        }


    }
}
