/*
 * Wraps the studio backend's REST endpoints as static async calls. Each call builds a full URL
 * from BaseURL and a relative endpoint path, passes the request to RestHttp and returns its result
 * as a pair of response object and numeric status code. BaseURL must be set before the first call,
 * because the URL helpers read it without a null check. A few methods check their input first and
 * return a locally made status of 400 without sending anything. Callers receive that in the same
 * shape as a server reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolriBex.Shared;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace SolriBex.Studio
{
    public static class StudioAPI
    {
        /// <summary>
        /// Stays null until the setter first succeeds.
        /// </summary>
        private static string baseURL;

        /// <summary>
        /// Base URL for the API.
        /// </summary>
        public static string BaseURL
        {
            get => baseURL;
            set
            {
                // Only absolute, well-formed URIs pass. A relative path or an empty string throws
                // ArgumentException and leaves the previous value in place.
                if (string.IsNullOrEmpty(value) || !Uri.IsWellFormedUriString(value, UriKind.Absolute))
                {
                    throw new ArgumentException("Invalid base URL provided.");
                }

                baseURL = value;
            }
        }

        // Endpoint constants
        private const string BytesURL = "ms/chat-bot/v1/bytes";
        private const string BytesTrialURL = "ms/chat-bot/v1/bytes/trial";
        private const string BuildsDefaultURL = "ms/chat-bot/v1/builds/default";
        /// <summary>
        /// GetBuildByID and UpdateBuild both format this path with the byte ID and symbol, one
        /// using GET and the other PUT.
        /// </summary>
        private const string SpecificBuildURL = "ms/chat-bot/v1/builds/{0}/{1}";
        private const string ChallengesURL = "ms/auth/v1/challenges";
        private const string LoginURL = "ms/auth/v1/login";
        private const string SendOTPURL = "ms/auth/v1/login/email/otp";
        private const string VerifyOTPURL = "ms/auth/v1/login/email/verify";
        private const string AuthorizeURL = "ms/auth/svc/v1/authorize";
        private const string LogoutURL = "ms/auth/v1/logout";
        private const string BackgroundPresetURL = "ms/media-upload/v1/bytes/backgrounds";
        private const string BackgroundUploadURL = "ms/media-upload/v1/bytes/background-images";
        private const string RecentColorsURL = "ms/media-upload/v1/bytes/colors";

        // Helper function to construct full URL
        private static string BuildUrl(string endpoint)
        {
            // TrimEnd removes every trailing slash, and the endpoint constants have no leading
            // one, so exactly one separator joins them. For example, a base ending in 'api//'
            // joined with BytesURL gives 'api/ms/chat-bot/v1/bytes'.
            return BaseURL.TrimEnd('/') + "/" + endpoint;
        }

        /// <summary>
        /// Values are URL-escaped, but keys are appended as given, in the dictionary's enumeration
        /// order. For {page: '2', q: 'red car'} the loop builds '?page=2&amp;q=red+car&amp;', and
        /// the final TrimEnd drops the last '&amp;'. A null or empty dictionary yields the same URL
        /// as BuildUrl.
        /// </summary>
        private static string BuildUrlWithQueryParams(string endpoint, Dictionary<string, string> queryParams)
        {
            var url = BaseURL.TrimEnd('/') + "/" + endpoint;
            if (queryParams != null && queryParams.Count > 0)
            {
                url += "?";
                foreach (var param in queryParams)
                {
                    url += $"{param.Key}={UnityWebRequest.EscapeURL(param.Value)}&";
                }

                url = url.TrimEnd('&'); // Remove the trailing '&' character
            }

            return url;
        }

        // Challenge Endpoint (POST)
        public static async UniTask<(ChallengeResponse, long)> SendChallenge(ChallengeRequest request,
            Dictionary<string, string> customHeaders = null)
        {
            var url = BuildUrl(ChallengesURL);
            // The third RestHttp argument is false here, as it is in Login, SendOTP, VerifyOTP and
            // GetBuildByID; every other call passes true.
            return await RestHttp.Post<ChallengeRequest, ChallengeResponse>(url, request, false, customHeaders);
        }

        // Login Endpoint (POST)
        public static async UniTask<(LoginResponse, long)> Login(LoginRequest request,
            Dictionary<string, string> customHeaders = null)
        {
            var url = BuildUrl(LoginURL);
            return await RestHttp.Post<LoginRequest, LoginResponse>(url, request, false, customHeaders);
        }

        // Authorize Endpoint (POST)
        public static async UniTask<(AuthorizationResponse, long)> Authorize(
            AuthorizeRequest request,
            Dictionary<string, string> customHeaders = null)
        {
            var url = BuildUrl(AuthorizeURL);
            return await RestHttp.Post<AuthorizeRequest, AuthorizationResponse>(url, request, true, customHeaders);
        }

        // Logout Endpoint (POST)
        public static async UniTask<(LogoutResponse, long)> Logout(LogoutRequest request,
            Dictionary<string, string> customHeaders = null)
        {
            var url = BuildUrl(LogoutURL);
            return await RestHttp.Post<LogoutRequest, LogoutResponse>(url, request, true, customHeaders);
        }

        // Send OTP Endpoint (POST)
        public static async UniTask<(string, long)> SendOTP(OTPRequest request,
            Dictionary<string, string> customHeaders = null)
        {
            var url = BuildUrl(SendOTPURL);
            // The response is typed as string rather than as a response class.
            return await RestHttp.Post<OTPRequest, string>(url, request, false, customHeaders);
        }

        // Verify OTP Endpoint (POST)
        public static async UniTask<(VerifyOTPResponse, long)> VerifyOTP(VerifyOTPRequest request,
            Dictionary<string, string> customHeaders = null)
        {
            var url = BuildUrl(VerifyOTPURL);
            return await RestHttp.Post<VerifyOTPRequest, VerifyOTPResponse>(url, request, false, customHeaders);
        }

        // Get BYTES Data Endpoint (GET)
        public static async UniTask<(BytesDataResponse, long)> GetBytesData(
            Dictionary<string, string> customHeaders = null)
        {
            var url = BuildUrl(BytesURL);
            // GetBytesData, GetBytesTrial and GetBuildDefault take no request data; the only thing
            // that varies per call is the optional header dictionary, passed straight through.
            return await RestHttp.Get<BytesDataResponse>(url, true, customHeaders);
        }

        // Get Build by ByteID and ByteSymbol Endpoint (GET)
        public static async UniTask<(BuildDetails, long)> GetBuildByID(int byteID, string byteSymbol,
            Dictionary<string, string> customHeaders = null)
        {
            // byteSymbol goes into the path as given, without URL escaping.
            var url = BuildUrl(string.Format(SpecificBuildURL, byteID, byteSymbol));
            return await RestHttp.Get<BuildDetails>(url, false, customHeaders);
        }

        // Get BYTES Trial Endpoint (GET)
        public static async UniTask<(BytesTrialResponse, long)> GetBytesTrial(
            Dictionary<string, string> customHeaders = null)
        {
            var url = BuildUrl(BytesTrialURL);
            return await RestHttp.Get<BytesTrialResponse>(url, true, customHeaders);
        }

        // Get Build Default Endpoint (GET)
        public static async UniTask<(BuildDetails, long)> GetBuildDefault(
            Dictionary<string, string> customHeaders = null)
        {
            var url = BuildUrl(BuildsDefaultURL);
            return await RestHttp.Get<BuildDetails>(url, true, customHeaders);
        }

        // Update Build Endpoint (PUT)
        public static async UniTask<(BuildDataResponse, long)> UpdateBuild(int byteID, string byteSymbol,
            BuildBackgroundRequest request, Dictionary<string, string> customHeaders = null)
        {
            var url = BuildUrl(string.Format(SpecificBuildURL, byteID, byteSymbol));
            // Sends the request body with PUT to the same formatted path that GetBuildByID reads.
            return await RestHttp.Put<BuildBackgroundRequest, BuildDataResponse>(url, request, true,
                customHeaders);
        }

        // Get Background Presets Endpoint (GET)
        public static async UniTask<(BackgroundPresetResponse, long)> GetBackgroundPreset(
            FetchBackgroundRequest request = null,
            Dictionary<string, string> customHeaders = null)
        {
            // A null request sends no query string. Otherwise the result of ToQueryParameters is
            // appended through BuildUrlWithQueryParams.
            var queryParams = request?.ToQueryParameters();
            var url = BuildUrlWithQueryParams(BackgroundPresetURL, queryParams);
            return await RestHttp.Get<BackgroundPresetResponse>(url, true, customHeaders);
        }

        // Get Background Upload Endpoint (GET)
        public static async UniTask<(BackgroundUploadedResponse, long)> GetBackgroundUploaded(
            Dictionary<string, string> customHeaders = null)
        {
            var url = BuildUrl(BackgroundUploadURL);
            return await RestHttp.Get<BackgroundUploadedResponse>(url, true, customHeaders);
        }

        // Post File for Background Upload (POST)
        public static async
            UniTask<(UploadBackgroundImageResponse, long)> AddBackgroundUpload(string filePath,
                Dictionary<string, string> customHeaders = null)
        {
            // This check runs before any network call. A missing or empty path returns (null, 400)
            // locally, in the same shape as a server 400.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                Debug.LogError("[StudioAPI] Invalid file path provided.");
                return (null, 400);
            }

            var form = new WWWForm();
            // The whole file is read into memory and sent as form field 'file' with the image/png
            // content type, whatever the file's extension.
            var byteData = File.ReadAllBytes(filePath);
            var fileName = Path.GetFileName(filePath);
            form.AddBinaryData("file", byteData, fileName, "image/png");
            // Posts the multipart form to the same endpoint that GetBackgroundUploaded reads with
            // GET.
            var uploadBackgroundImageResponse
                = await RestHttp.PostFormData<UploadBackgroundImageResponse>(
                    BuildUrl(BackgroundUploadURL),
                    form,
                    true, customHeaders);
            return uploadBackgroundImageResponse;
        }

        // Delete Uploaded Background (DELETE)
        public static async UniTask<(bool, long)> DeleteBackgroundUpload(int backgroundId,
            Dictionary<string, string> customHeaders = null)
        {
            // An ID of zero or below returns (false, 400) without sending a request.
            if (backgroundId <= 0)
            {
                Debug.LogError("[StudioAPI] Invalid background ID provided.");
                return (false, 400);
            }

            // The body is discarded and only the status decides the result: a 204 yields (true,
            // 204), and a 404 yields (false, 404).
            var (_, statusCode) =
                await RestHttp.Delete<object>(
                    BuildUrl(string.Format(BackgroundUploadURL + "/{0}", backgroundId)),
                    true, customHeaders);
            return (statusCode is 200 or 204, statusCode);
        }

        // Get Recent Colors Endpoint (GET)
        public static async UniTask<(RecentColorsResponse, long)> GetRecentColors(int limit,
            Dictionary<string, string> customHeaders = null)
        {
            // A limit of zero or below returns the default response with status 400 without
            // contacting the server.
            if (limit <= 0)
            {
                Debug.LogError("[StudioAPI] limit must be greater than equal 1");
                return (default, 400);
            }

            var url = BuildUrl(RecentColorsURL);
            return await RestHttp.Get<RecentColorsResponse>(url, true, customHeaders);
        }
    }
}
