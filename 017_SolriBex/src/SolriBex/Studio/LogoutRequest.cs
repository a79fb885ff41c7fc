/*
 * Logout request and reply models; BoardingManager fills the request from its session fields.
 */
namespace SolriBex.Studio
{
    using Newtonsoft.Json;

    public class LogoutRequest
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("account_id")]
        public int AccountId { get; set; }

        [JsonProperty("account_type")]
        public string AccountType { get; set; }

        [JsonProperty("device_id")]
        public string DeviceId { get; set; }
    }

    public class LogoutResponse
    {
        /// <summary>
        /// BoardingManager treats anything other than exactly "ok" as a failed logout.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
