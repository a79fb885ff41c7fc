/*
 * Login flow with two frames: an email frame, then an OTP frame. Sending locks the email controls
 * and raises OnSendOTP. Outside code answers with ShowOTPMenu on success or ShowErrorMessage on
 * failure. Login locks the OTP controls and raises OnVerifyOTP, and a failure comes back through
 * ShowOTPInvalid. Resend raises OnSendOTP with true, so the reply should be ShowOTPMenu(true),
 * which keeps the OTP frame. Update counts down the resend cooldown started by ShowOTPMenu.
 */
using System;
using System.Text.RegularExpressions;
using SolriBex.DataManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UILoginMenu : UIResponsiveMenu
    {
        public Action OnConnectWallet;
        public Action<OTPRequest, bool> OnSendOTP;
        public Action<VerifyOTPRequest> OnVerifyOTP;

        [SerializeField]
        private Button btnConnectWallet;
        [SerializeField]
        private Button btnExit;
        [SerializeField]
        private Button btnExit2;
        [SerializeField]
        private Button btnSendOtp;
        [SerializeField]
        private Button btnLogin;
        [SerializeField]
        private TMP_InputField inputEmail;
        [SerializeField]
        private TextMeshProUGUI label;
        [SerializeField]
        private GameObject loginFrame;
        [SerializeField]
        private GameObject otpFrame;
        [SerializeField]
        private GameObject errorGameObject;

        [SerializeField]
        private UIInputGroup otpInputGroup;
        [SerializeField]
        private Button btnBackToLogin;
        [SerializeField]
        private Button btnResendOtp;

        [SerializeField] 
        private TextMeshProUGUI otpLabel;
        [SerializeField]
        private TextMeshProUGUI labelResendOtp;
        [SerializeField]
        private float resendTimer;

        private bool _onTimer;
        private float _resendTimer;
        
        public override void Initialize()
        {
            // btnExit hides the menu. btnExit2 and btnBackToLogin call ShowMenu, which returns to
            // the email frame with the email cleared.
            btnExit.onClick.AddListener(HideMenu);
            btnExit2.onClick.AddListener(ShowMenu);
            btnConnectWallet.onClick.AddListener(() =>
            {
                OnConnectWallet?.Invoke();
            });
            
            btnBackToLogin.onClick.AddListener(ShowMenu);
            
            btnSendOtp.onClick.AddListener(() =>
            {
                if (!ValidateEmail(inputEmail.text))
                {
                    ShowErrorMessage("Please enter a valid email address.");
                    return;
                }
                
                ResetError();
                
                // Both stay locked until outside code replies. ShowErrorMessage unlocks them, and
                // ShowMenu unlocks them through ResetError.
                inputEmail.interactable = false;
                btnSendOtp.interactable = false;
                OnSendOTP?.Invoke(new OTPRequest()
                {
                    Email = inputEmail.text
                }, false);
            });
            
            btnLogin.onClick.AddListener(() =>
            {
                btnLogin.interactable = false;
                // Resend is locked too. ShowOTPInvalid unlocks it only if the cooldown has ended.
                btnResendOtp.interactable = false;
                otpInputGroup.SetInteractable(false);
                
                OnVerifyOTP?.Invoke(new VerifyOTPRequest()
                {
                    Email = inputEmail.text,
                    OTP = otpInputGroup.OTP
                });
            });
            
            btnResendOtp.onClick.AddListener(() =>
            {
                btnLogin.interactable = false;
                otpInputGroup.SetInteractable(false);

                // The resend button itself stays clickable here. It is locked when the reply calls
                // ShowOTPMenu, which restarts the cooldown.
                OnSendOTP?.Invoke(new OTPRequest()
                {
                    Email = inputEmail.text
                }, true);
            });

            // A complete paste runs the login handler directly, the same as a click.
            otpInputGroup.OnPasted += _ =>
            {
                // auto login
                btnLogin.onClick?.Invoke();
            };
            
            otpInputGroup.OnInputValid += valid =>
            {
                btnLogin.interactable = valid;
            };
            
            
            // Only a non-blank email enables sending. The format is checked on click.
            inputEmail.onValueChanged.AddListener(s =>
            {
                btnSendOtp.interactable = !string.IsNullOrWhiteSpace(s);
            });
            
            inputEmail.onSubmit.AddListener(_ =>
            {
                // UnityEvent.Invoke runs the click handler even when the button is not
                // interactable, so Enter always attempts a send.
                btnSendOtp.onClick?.Invoke();
            });
            
            inputEmail.interactable = true;
            btnSendOtp.interactable = false;
            base.Initialize();
        }
        
        
        private void Update()
        {
            if (_onTimer)
            {
                // Runs each frame while the cooldown is active. For example, 29.6 seconds left
                // shows "Resend OTP(30)" because the {0:0} format rounds.
                _resendTimer -= Time.deltaTime;
                
                labelResendOtp.SetText(string.Format("<color=grey>Resend OTP({0:0})</color>", _resendTimer));

                // When the cooldown reaches zero, the button unlocks and the label returns to its
                // plain text.
                if (_resendTimer <= 0f)
                {
                    _onTimer = false;
                    btnResendOtp.interactable = true;
                    labelResendOtp.SetText("Resend OTP");
                }
            }
        }
        
        public override void ShowMenu()
        {
            base.ShowMenu();
            gameObject.SetActive(true);
            loginFrame.SetActive(true);
            otpFrame.SetActive(false);
            inputEmail.text = string.Empty;
            ResetError();
        }

        public void ShowOTPMenu(bool resent = false)
        {
            // A resend keeps the OTP frame and resets only the label, the boxes and the cooldown.
            if(!resent)
            {
                loginFrame.SetActive(false);
                otpFrame.SetActive(true);
            }

            // Login stays locked until the code group reports that every box is filled.
            btnLogin.interactable = false;
            otpLabel.SetText($"A one time authentication code has been {(resent ? "resent" : "sent")} to\n<b>{inputEmail.text}</b>");

            otpInputGroup.ResetInputGroup();
            otpInputGroup.SetInteractable(true);
            
            SetResendTimer();
        }

        public void ShowOTPInvalid(string errorCode)
        {
            otpInputGroup.SetBorderError(true);
            otpInputGroup.SetInteractable(true);
            btnResendOtp.interactable = !_onTimer;
            
            // Error code "500" shows the mismatch text. Any other code shows the expired text.
            otpLabel.SetText(errorCode == "500" 
                ? "<color=#FF0307>Oops! That code doesn't match. Please make sure you entered it correctly and try again.</color>" 
                : "<color=#FF0307>Oops! That code expired, please try again.</color>");
        }
        
        public void ShowErrorMessage(string customMessage = "")
        {
            errorGameObject.SetActive(true);
            // Unlocks sending so the user can retry. A null, empty or blank customMessage falls
            // back to the default email-verification message.
            btnSendOtp.interactable = true;
            inputEmail.interactable = true;
    
            ColorUtility.TryParseHtmlString("#FF0307", out var color);
            
            inputEmail.colors = new ColorBlock()
            {
                normalColor = color,
                highlightedColor = color,
                pressedColor = color,
                selectedColor = color,
                disabledColor = color,
                colorMultiplier = 1,
                fadeDuration = 0.1f
            };
            
            inputEmail.ReleaseSelection();

            var message =
                $"To enable the email login option, users must verify their email address " +
                $"on their vantal account. <color=#3898FFFF><link=\"https://docs.vantal.example/userguide/feature-guide/how-to-activate-email-login\">Learn more</link></color>";

            label.text = string.IsNullOrWhiteSpace(customMessage) ? message : customMessage;
            label.color = color;
        }

        /// <summary>
        /// Unlocks the email controls, hides the error object and returns the label and field
        /// colours to their normal look.
        /// </summary>
        private void ResetError()
        {
            btnSendOtp.interactable = true;
            inputEmail.interactable = true;
            errorGameObject.SetActive(false);

            var color = Color.white;
            color.a = 0.5f;
    
            label.color = color;
            
            ColorUtility.TryParseHtmlString("#3898FF", out var normalColor);
            
            inputEmail.colors = new ColorBlock()
            {
                normalColor = new Color(1,1,1,0.1f),
                highlightedColor = normalColor,
                pressedColor = normalColor,
                selectedColor = normalColor,
                disabledColor = normalColor,
                colorMultiplier = 1,
                fadeDuration = 0.1f
            };
        }

        private bool ValidateEmail(string emailInput)
        {
            string emailPattern = @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$";
            return Regex.IsMatch(emailInput, emailPattern);
        }

        private void SetResendTimer()
        {
            _onTimer = true;
            // resendTimer is the cooldown in seconds, set in the inspector.
            _resendTimer = resendTimer;
            btnResendOtp.interactable = false;
        }
    }
}
