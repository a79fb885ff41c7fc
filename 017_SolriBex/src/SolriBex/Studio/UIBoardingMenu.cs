/*
 * Runs the boarding screen. It forwards wallet and OTP events from its login menu and drives a
 * sign-wallet widget.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UIBoardingMenu : UIResponsiveMenu
    {
        [SerializeField] private Button btnConnectWallet, btnLogout;

        [SerializeField] private UIResponsiveMenu widgetSign;
        [SerializeField] private Button btnSignWallet;
        [SerializeField] private GameObject loadingSign;

        [SerializeField] private Button btnDisconnect;
        [SerializeField] private Button btnClose;

        [SerializeField] private UILoginMenu loginMenu;

        public Action OnConnectWallet, OnDisconnectWallet, OnLogout, OnSignWallet;

        public Action<OTPRequest, bool> OnSendOTP;
        public Action<VerifyOTPRequest> OnVerifyOTP;

        public override void Initialize()
        {
            widgetSign.Initialize();
            loginMenu.Initialize();

            // Re-raising the login menu's events lets callers subscribe here without reaching into
            // loginMenu.
            loginMenu.OnConnectWallet += () => { OnConnectWallet?.Invoke(); };
            loginMenu.OnSendOTP += (otpRequest, resent) => { OnSendOTP?.Invoke(otpRequest, resent); };
            loginMenu.OnVerifyOTP += verifyOTPRequest => { OnVerifyOTP?.Invoke(verifyOTPRequest); };

            btnConnectWallet.onClick.AddListener(() => { loginMenu.ShowMenu(); });

            btnLogout.onClick.AddListener(() => { OnLogout?.Invoke(); });

            btnSignWallet.onClick.AddListener(() =>
            {
                // Sign disables itself and shows loadingSign until ShowSignWidget(true) re-enables
                // it.
                SetInteractable(false);
                OnSignWallet?.Invoke();
            });
            // Disconnect and close do the same thing: hide the sign widget, then raise
            // OnDisconnectWallet.
            btnDisconnect.onClick.AddListener(() =>
            {
                ShowSignWidget(false);
                OnDisconnectWallet?.Invoke();
            });

            btnClose.onClick.AddListener(() =>
            {
                ShowSignWidget(false);
                OnDisconnectWallet?.Invoke();
            });

            // base.Initialize runs last, after the child menus and listeners are set up.
            base.Initialize();
        }

        public void ShowSignWidget(bool isEnabled)
        {
            if (isEnabled)
            {
                SetInteractable(true);
                widgetSign?.ShowMenu();
            }
            else
            {
                // Hiding leaves the button state as it is; the next show(true) resets it.
                widgetSign?.HideMenu();
            }
        }

        public void ShowOTPMenu(bool isResent)
        {
            loginMenu.ShowOTPMenu(isResent);
        }

        public void ShowEmailBindRequired()
        {
            loginMenu.ShowErrorMessage("");
        }

        public void ShowOTPInvalid(string verifyOtpResponse)
        {
            loginMenu.ShowOTPInvalid(verifyOtpResponse);
        }

        /// <summary>
        /// Hiding the boarding menu also hides the login menu.
        /// </summary>
        public override void HideMenu()
        {
            base.HideMenu();
            loginMenu.HideMenu();
        }

        private void SetInteractable(bool isEnabled)
        {
            btnSignWallet.interactable = isEnabled;
            loadingSign.SetActive(!isEnabled);
        }

        /// <summary>
        /// Both test methods just call ShowSignWidget.
        /// </summary>
        public void TestActivateSign()
        {
            ShowSignWidget(true);
        }

        public void TestDeactivateSign()
        {
            ShowSignWidget(false);
        }
    }
}
