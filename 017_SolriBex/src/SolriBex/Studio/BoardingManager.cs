/*
 * Drives the sign-in lifecycle for the studio. It keeps the session token, account id and account
 * type in fields, calls StudioAPI for each step, and reports each outcome through Action events. A
 * wallet login starts with Challenge, whose listener later passes a LoginRequest to Login; an
 * email login runs SendOTP and then VerifyOTP. Both successful paths store the credentials and
 * call Authorize, which hands the token to RestHttp and persists it in PlayerPrefs. Board reuses
 * persisted credentials to authorize without a fresh login, and an authorization failure triggers
 * Logout, which resets the fields and deletes the saved keys.
 */
using Newtonsoft.Json;
using Cysharp.Threading.Tasks;
using UnityEngine;
using System;
using SolriBex.Shared;
using Reown.AppKit.Unity;

namespace SolriBex.Studio
{
    public class BoardingManager : MonoBehaviour
    {
        [SerializeField] bool testMode;
        [SerializeField] string authToken;
        /// <summary>
        /// 
        /// 1. ChallengeResponse = Used for Logging in
        /// 2. walletAddress = Used as "context" to fill the wallet address
        /// 
        /// </summary>
        public Action<ChallengeResponse, string> OnChallengeReceived;
        public Action OnLoggedIn;             //  Used as a trigger after completing login via SOL / Email
        public Action OnAuthorized;           //  Used after a login request './Authorize'
        public Action OnLoggedOut;            //  Used after a successful logout '/Logout'

        public Action OnBoardRequired;        //  Used to notify a request to login / session has expired
        public Action OnBoarded;
        public Action OnEmailBindRequired;    //  Used to notify that the email must be verified before an OTP can be sent
        
        public Action<bool> OnOTPSent;        //  Used to notify if the OTP has been sent
        public Action<string> OnOTPInvalid;   //  Used to notify if the OTP is invalid

        public Action OnLoginFailure;         //  Function encountered a failure while requesting login via SOL (Phantom) / Email, no session found
        public Action OnChallengeFailure;     //  Function encountered a failure while requesting for a challenge
        public Action OnAuthorizedFailure;    //  Function encountered a failure while request Authorize execution

        /// <summary>
        /// Session state shared by every step: Login and VerifyOTP fill it, Logout resets it to
        /// empty strings and zero, and SaveUserState and RestoreUserState mirror it to PlayerPrefs.
        /// </summary>
        string accessToken;
        int accountId;
        string accountType;

        public string GetAccessToken()
        {
            return accessToken;
        }
        /// <summary>
        /// Returns the id as text, so before any login or after a logout the result is "0".
        /// </summary>
        public string GetAccountId()
        {
            return accountId.ToString();
        }

        /// <summary>
        /// 
        /// Note:
        /// 'Board' - an optimal SOL(Phantom) login in one 'tap'
        /// 
        /// </summary>
        public async UniTask Board()
        {
            testMode = false;

            // RestoreUserState fills the fields only when an AccessToken key exists; a missing
            // AccountId or AccountType then reads back as 0 or an empty string.
            if (RestoreUserState())
            {
                Debug.Log("[Web3Manager] Restoring previous user session...");
                var request = new AuthorizeRequest
                {
                    AccessToken = accessToken,
                    AccountId = accountId,
                    AccountType = accountType
                };
                // If the server rejects the restored token, Authorize raises OnAuthorizedFailure
                // and logs out, which deletes the saved keys so the next Board call raises
                // OnBoardRequired.
                await Authorize(request); // Auto authorize
            }
            else
            {
                Debug.Log("[Web3Manager] No previous session found. Requiring login.");
                OnBoardRequired?.Invoke();
            }
        }
        public async UniTask Challenge(string walletAddress)
        {
            // Exceptions from the request are caught and only logged here, so no failure event
            // fires in that case.
            try
            {
                Debug.Log($"[Web3Manager] Wallet connected: {walletAddress}");

                // Send challenge request
                var (challenge, challengeCode) = await StudioAPI.SendChallenge(new ChallengeRequest() {
                    WalletPublicKey = walletAddress
                });

                // A null body is handled like a bad HTTP code, so OnChallengeReceived listeners
                // get a non-null challenge.
                if (!DesktopAppUtils.IsResultOK(challengeCode) || challenge == null)
                {
                    OnChallengeFailure?.Invoke();
                    Debug.LogError($"[Web3Manager] Failed to send challenge. HTTP Code: {challengeCode}");
                    return;
                }

                Debug.Log($"[Web3Manager] Challenge received: {challenge.LoginMessage}");
                // The wallet address travels with the challenge, so the listener has it when it
                // builds the LoginRequest.
                OnChallengeReceived?.Invoke(challenge, walletAddress);
            }
            catch (Exception e)
            {
                Debug.LogError($"[Web3Manager] Error during wallet connection: {e.Message}");
            }
        }
        public async UniTask Login(LoginRequest loginRequest)
        {
            // Unlike Challenge, this method has no try/catch, so an exception from the request
            // reaches the awaiting caller.
            var (loginResponse, loginCode) = await StudioAPI.Login(loginRequest);

            if (!DesktopAppUtils.IsResultOK(loginCode) || loginResponse == null)
            {
                OnLoginFailure?.Invoke();
                Debug.LogError($"[Web3Manager] Failed to login. HTTP Code: {loginCode}");
                return;
            }
 
            Debug.Log("[Web3Manager] Login successful.");
            // The fields must be set before Authorize runs, because Authorize copies
            // this.accessToken into RestHttp rather than the token in its request.
            accessToken = loginResponse.AccessToken;
            accountId = loginResponse.AccountId;
            accountType = loginResponse.AccountType;

            // OnLoggedIn fires before authorization finishes, so a listener can see a login that
            // Authorize then rejects and logs out.
            OnLoggedIn?.Invoke();

            // Proceed to authorization
            var authorizeRequest = new AuthorizeRequest
            {
                AccessToken = accessToken,
                AccountId = accountId,
                AccountType = accountType
            };

            await Authorize(authorizeRequest);
        }
        public async UniTask Authorize(AuthorizeRequest authorizeRequest)
        {
            var (authResponse, authCode) = await StudioAPI.Authorize(authorizeRequest);
            // An OK HTTP code with IsAuthorized false still counts as a failure.
            if (!DesktopAppUtils.IsResultOK(authCode) || !authResponse.IsAuthorized)
            {
                Debug.LogError($"[Web3Manager] Authorization failed. HTTP Code: {authCode}");
                OnAuthorizedFailure?.Invoke();

                // Force Logout
                Logout().Forget();
                return;
            }

            // The token is handed to RestHttp only after the server has confirmed it.
            RestHttp.AccessToken = this.accessToken;

            Debug.Log("[Web3Manager] Authorization successful. You can now access the APIs.");
            // A token is written to PlayerPrefs only once the server has accepted it.
            SaveUserState();
            OnAuthorized?.Invoke();
        }
        public async UniTask Logout()
        {
            try
            {
                // With no token there is nothing to send, so the method just resets local state
                // and still raises OnLoggedOut.
                if (string.IsNullOrEmpty(accessToken))
                {
                    Debug.LogWarning("[Web3Manager] No active session to logout.");
                    accessToken = string.Empty;
                    accountId = 0;
                    accountType = string.Empty;
                    ClearSavedState();
                    OnLoggedOut?.Invoke();
                    return;
                }

                // DeviceId is always sent as an empty string.
                var (logoutResponse, logoutCode) = await StudioAPI.Logout(new LogoutRequest
                {
                    AccessToken = accessToken,
                    AccountId = accountId,
                    AccountType = accountType,
                    DeviceId = ""
                });

                // A bad code or a non-ok status is only logged, and the local session is still
                // cleared below; only an exception from the request, caught at the end, leaves the
                // fields untouched.
                if (!DesktopAppUtils.IsResultOK(logoutCode) || logoutResponse?.Status != "ok")
                {
                    Debug.LogError($"[Web3Manager] Logout failed. HTTP Code: {logoutCode}");
                }

                Debug.Log("[Web3Manager] Logout successful.");
                accessToken = string.Empty;
                accountId = 0;
                accountType = string.Empty;
                ClearSavedState();
                OnLoggedOut?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError($"[Web3Manager] Error during logout: {e.Message}");
            }
        }

        public async UniTask SendOTP(OTPRequest otpRequest, bool resent = false)
        {
            // The response body is discarded, and only the HTTP code decides the outcome.
            var (_, otpSentCode) = await StudioAPI.SendOTP(otpRequest);
            // Every non-OK code is reported as OnEmailBindRequired, whatever its cause.
            if (!DesktopAppUtils.IsResultOK(otpSentCode))
            {
                OnEmailBindRequired?.Invoke();
                Debug.LogError($"[Web3Manager] Failed to send OTP. users must verify their email address: {otpSentCode}");
                return;
            }
            // Passes the resent flag through so listeners can tell a first send from a resend.
            OnOTPSent?.Invoke(resent);
            Debug.Log("[Web3Manager] OTP sent successfully.");
        }

        public async UniTask VerifyOTP(VerifyOTPRequest otpVerifyRequest)
        {
            var (otpResponse, verifiedOTPCode) = await StudioAPI.VerifyOTP(otpVerifyRequest);
            // OnOTPInvalid receives the HTTP status code as text; for example, a 400 reply yields
            // "400".
            if (!DesktopAppUtils.IsResultOK(verifiedOTPCode))
            {
                Debug.LogError($"[Web3Manager] Failed to verify OTP. HTTP Code: {verifiedOTPCode}");
                OnOTPInvalid?.Invoke(verifiedOTPCode.ToString());
                return;
            }
            Debug.Log("[Web3Manager] OTP verified successfully.");

            // This follows the same order as Login: fill the fields, raise OnLoggedIn, then
            // authorize.
            accessToken = otpResponse.AccessToken;
            accountId = otpResponse.AccountId;
            accountType = otpResponse.AccountType;

            OnLoggedIn?.Invoke();

            var authorizeRequest = new AuthorizeRequest()
            {
                AccessToken = accessToken,
                AccountId = accountId,
                AccountType = accountType
            };

            await Authorize(authorizeRequest);
        }

        private void SaveUserState()
        {
            // These keys are the ones RestoreUserState reads and ClearSavedState deletes, so
            // renaming one means changing all three methods; Save writes them to storage at once.
            PlayerPrefs.SetString("AccessToken", accessToken);
            PlayerPrefs.SetInt("AccountId", accountId);
            PlayerPrefs.SetString("AccountType", accountType);
            PlayerPrefs.Save();
            Debug.Log("[Web3Manager] User state saved.");
        }

        // Restore user state from PlayerPrefs
        private bool RestoreUserState()
        {
            if (PlayerPrefs.HasKey("AccessToken"))
            {
                accessToken = PlayerPrefs.GetString("AccessToken");
                accountId = PlayerPrefs.GetInt("AccountId");
                accountType = PlayerPrefs.GetString("AccountType");

                Debug.Log("[Web3Manager] User state restored.");
                return true;
            }
            return false;
        }

        public void ClearSavedState()
        {
            PlayerPrefs.DeleteKey("AccessToken");
            PlayerPrefs.DeleteKey("AccountId");
            PlayerPrefs.DeleteKey("AccountType");
            PlayerPrefs.DeleteKey("WalletAddress");
            PlayerPrefs.Save();
            Debug.Log("[Web3Manager] User state cleared.");
        }


        #region TEST
        void TestBoard() => Board().Forget();
        void TestLogin(string wallet) => Challenge(wallet).Forget();
        void TestLogin()
        {
        }
        void TestLogout() => Logout().Forget();
        #endregion
    }
}
