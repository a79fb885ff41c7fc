/*
 * Menu with two buttons, try another wallet and disconnect. Each raises its own event and leaves
 * the handling to listeners.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UINoBytes : UIResponsiveMenu
    {
        public Action OnTryAnotherWallet;
        public Action OnDisconnect;
        
        [SerializeField]
        private Button btnTryAnotherWallet;
        [SerializeField]
        private Button btnDisconnect;
        
        public override void Initialize()
        {
            // The base menu is set up before the two listeners are added.
            base.Initialize();
            btnTryAnotherWallet.onClick.AddListener(() => { OnTryAnotherWallet?.Invoke();});
            btnDisconnect.onClick.AddListener(() => { OnDisconnect?.Invoke();});
        }
        
        
    }
}
