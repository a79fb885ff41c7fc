/*
 * Collects a username and password from two setting fields and, when the child button is pressed,
 * passes them to OnUserValid with one callback that hides the panel and another that shows the
 * error object. Init must run first to wire the button.
 */
using System;
using VelreLin.Tool.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Viewer
{
    public class UIUserLogin : MonoBehaviour
    {
        /// <summary>
        /// Invoked without a null check, so it must be assigned before the button is pressed.
        /// </summary>
        public Action<string, string, Action, Action<string>> OnUserValid;
        
        [Header("=== UI ===")]
        [SerializeField] UISettingItemValueString uiUser;
        [SerializeField] UISettingItemValueString uiPwd;
        [SerializeField] GameObject goError;

        private UISettingButtonSub uiValid;
        

        public void Init()
        {
            goError.SetActive(false);
            uiUser.Enabled(true);
            uiPwd.Enabled(true);

            // Includes inactive children, so the button is found while the panel is hidden.
            uiValid = this.gameObject.GetComponentInChildren<UISettingButtonSub>(true);
            uiValid.OnPressed = InternalOnValid;
            uiValid.Enabled(true);
        }

        public void SetCredential(string username, string password)
        {
            uiUser.SetValue(username);
            uiPwd.SetValue(password);
        }

        public void Open()
        {
            this.gameObject.SetActive(true);
        }

        public void Close()
        {
            this.gameObject.SetActive(false);
        }

        public void InternalOnValid()
        {
            OnUserValid.Invoke(uiUser.GetValue(), uiPwd.GetValue(), () => { 
                Close();
            },(error) => {
                // Switching off then on re-runs the error object's enable handling even when it is
                // already shown; the error text is ignored.
                goError.SetActive(false);
                goError.SetActive(true);
            });


        }



    }
}
