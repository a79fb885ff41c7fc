/*
 * Permission screen. Its three buttons raise camera, access and restart events, and outside code
 * reports back through the setters.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UIPermissionMenu : UIResponsiveMenu
    {
        public Action OnRequestCamera;
        public Action OnRequestAccess;
        public Action OnRestartApp;
        
        [SerializeField]
        private Button btnRequestCamera;
        [SerializeField]
        private Button btnRequestAccess;

        [SerializeField]
        private GameObject checkCamera;
        [SerializeField]
        private GameObject checkAccess;
        
        [SerializeField]
        private Button btnRestartApp;
        
        public override void Initialize()
        {
            base.Initialize();
            btnRequestCamera.onClick.AddListener(() =>
            {
                OnRequestCamera?.Invoke();
            });
            
            btnRequestAccess.onClick.AddListener(() =>
            {
                OnRequestAccess?.Invoke();
            });
            
            btnRestartApp.onClick.AddListener(() =>
            {
                OnRestartApp?.Invoke();
            });
            
        }
        
        /// <summary>
        /// A granted permission locks its request button and shows its check mark. A denied one
        /// unlocks the button and hides the mark.
        /// </summary>
        public void SetCameraPermission(bool isGranted)
        {
            btnRequestCamera.interactable = !isGranted;
            checkCamera.SetActive(isGranted);
        }
        
        public void SetAccessPermission(bool isGranted)
        {
            btnRequestAccess.interactable = !isGranted;
            checkAccess.SetActive(isGranted);
        }

        /// <summary>
        /// Restart is enabled only when outside code passes true.
        /// </summary>
        public void SetRestart(bool val)
        {
            btnRestartApp.interactable = val;
        }
    }
}
