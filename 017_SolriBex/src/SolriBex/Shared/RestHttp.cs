/*
 * Static helper for JSON REST calls. Each verb method first rebuilds one shared header set, with
 * or without a bearer token, then awaits the matching Rest call and turns the response into a
 * deserialized result plus status code. Headers, tokens and the debug flag are static, so every
 * caller shares them. Exceptions in a call become a default result with status 500 rather than
 * propagating, and no request can be cancelled because each passes CancellationToken.None.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Utilities.WebRequestRest;
using WWWForm = UnityEngine.WWWForm;

namespace SolriBex.Shared
{
    public class RestHttp
    {
        /// <summary>
        /// Shared by every request: CreateHeader and AddHeader write into it, so a custom header
        /// supplied once stays on all later requests until RemoveHeader takes it out.
        /// </summary>
        public static Dictionary<string, string> Headers = new Dictionary<string, string>();
        public static bool useDebug = true;
        const string content_type = "Content-Type";
        const string authorization = "Authorization";
        const string content_length = "Content-Length";
        const string application_json = "application/json";
        const string application_octet_stream = "application/octet-stream";
        public static string AccessToken;
        public static string RefreshToken;
        /// <summary>
        /// Read fresh on each request, so a new AccessToken takes effect on the next call; a null
        /// token yields just "Bearer ".
        /// </summary>
        public static string Bearertoken => "Bearer " + AccessToken;
        public static Action OnRequestFailed { get; set; }

        /// <summary>
        /// Mutates the shared Headers: Authorization is set to the current bearer token when
        /// isOAuth is true and removed otherwise, then each custom header overwrites or adds its
        /// key.
        /// </summary>
        private static RestParameters CreateHeader(bool isOAuth, Dictionary<string, string> customHeaders = null)
        {
            if (isOAuth)
            {
                if (Headers.ContainsKey(authorization))
                    Headers[authorization] = Bearertoken;
                else
                    Headers.Add(authorization, Bearertoken);
            }
            else
            {
                Headers.Remove(authorization);
            }


            if (customHeaders != null)
            {
                foreach (KeyValuePair<string, string> header in customHeaders)
                {
                    if (Headers.ContainsKey(header.Key))
                        Headers[header.Key] = header.Value;
                    else
                        Headers.Add(header.Key, header.Value);
                }
            }

            return new RestParameters(Headers);
        }

        /// <summary>
        /// The header persists and is merged with the auth and custom headers on every later
        /// request.
        /// </summary>
        public static void AddHeader(string key, string value)
        {
            if (Headers.ContainsKey(key))
                Headers[key] = value;
            else
                Headers.Add(key, value);
        }

        public static void RemoveHeader(string key)
        {
            if (Headers.ContainsKey(key))
                Headers.Remove(key);
        }

        /// <summary>
        /// The body is serialized with Newtonsoft.Json. Any exception while sending or processing
        /// is logged and reported as (default, 500), so a 500 may not come from the server.
        /// </summary>
        public static async UniTask<(TResult result, long statusCode)> Put<TRequest, TResult>(string url,
            TRequest body, bool useAuthentication = true, Dictionary<string, string> customHeaders = null)
        {
            var parameters = CreateHeader(useAuthentication, customHeaders);
            try
            {
                var response =
                    await Rest.PutAsync(url, JsonConvert.SerializeObject(body), parameters,
                        CancellationToken.None);
                return ProcessResponse<TResult>(response);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[RestClient] Exception during PUT request: {ex.Message}");
                return (default, 500);
            }
        }

        public static async UniTask<(TResult result, long statusCode)> Post<TRequest, TResult>(string url,
            TRequest body, bool useAuthentication = true, Dictionary<string, string> customHeaders = null)
        {
            var parameters = CreateHeader(useAuthentication, customHeaders);

            try
            {
                var response =
                    await Rest.PostAsync(url, JsonConvert.SerializeObject(body), parameters, CancellationToken.None);
                return ProcessResponse<TResult>(response);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[RestClient] Exception during POST request: {ex.Message}");
                return (default, 500);
            }
        }

        /// <summary>
        /// Sends the WWWForm as is instead of JSON, yet the response is still parsed as JSON into
        /// TResult.
        /// </summary>
        public static async UniTask<(TResult result, long statusCode)> PostFormData<TResult>(string url,
            WWWForm formData, bool useAuthentication = true, Dictionary<string, string> customHeaders = null)
        {
            var parameters = CreateHeader(useAuthentication, customHeaders);

            try
            {
                var response = await Rest.PostAsync(url, formData, parameters, CancellationToken.None);
                return ProcessResponse<TResult>(response);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[RestClient] Exception during POST form-data request: {ex.Message}");
                return (default, 500);
            }
        }

        public static async UniTask<(TResult result, long statusCode)> Get<TResult>(string url,
            bool useAuthentication = true, Dictionary<string, string> customHeaders = null)
        {
            var parameters = CreateHeader(useAuthentication, customHeaders);

            try
            {
                var response = await Rest.GetAsync(url, parameters, CancellationToken.None);
                return ProcessResponse<TResult>(response);
            }
            catch (Exception)
            {
                return (default, 500);
            }
        }

        public static async UniTask<(TResult result, long statusCode)> Delete<TResult>(string url,
            bool useAuthentication = true, Dictionary<string, string> customHeaders = null)
        {
            var parameters = CreateHeader(useAuthentication, customHeaders);

            try
            {
                var response =
                    await Rest.DeleteAsync(url, parameters, CancellationToken.None);
                return ProcessResponse<TResult>(response);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[RestClient] Exception during DELETE request: {ex.Message}");
                return (default, 500);
            }
        }

        /// <summary>
        /// Deserializes the body only for successful responses; a null result, a JSON error and an
        /// unsuccessful status all return default with the response's real code.
        /// </summary>
        private static (TResult result, long statusCode) ProcessResponse<TResult>(Response response)
        {
            Rest.Validate(response, true, "ProcessResponse");

            if (response.Successful)
            {
                try
                {
                    var result = JsonConvert.DeserializeObject<TResult>(response.Body);
                    if (result != null)
                        return (result, response.Code);
                }
                catch (JsonException)
                {
                    return (default, response.Code);
                }
            }


            // For example, a 404, or a 200 whose body is the JSON literal null, both end here, so
            // callers must check the result as well as the code.
            return (default, response.Code);
        }
    }
}
