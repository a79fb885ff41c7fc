/*
 * Login reply whose token, account id and account type BoardingManager copies into its fields
 * before authorizing.
 */
namespace SolriBex.Studio
{
    using Newtonsoft.Json;

    public class LoginResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("account_id")]
        public int AccountId { get; set; }

        [JsonProperty("account_type")]
        public string AccountType { get; set; }
    }
}
