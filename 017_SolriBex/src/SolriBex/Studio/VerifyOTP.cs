/*
 * Value-type request and reply for code verification; a successful reply supplies the same session
 * fields as a wallet login.
 */
namespace SolriBex.Studio
{
    using Newtonsoft.Json;

    public struct VerifyOTPRequest
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("otp")]
        public string OTP { get; set; }
    }

    public struct VerifyOTPResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("account_id")]
        public int AccountId { get; set; }

        [JsonProperty("account_type")]
        public string AccountType { get; set; }

        /// <summary>
        /// BoardingManager judges success by the HTTP code and never reads Error.
        /// </summary>
        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
