/*
 * Shape of the authorization reply, with each snake_case JSON key mapped onto a property through
 * Newtonsoft.Json attributes.
 */
namespace SolriBex.Studio
{
    using Newtonsoft.Json;

    // Main response class
    public class AuthorizationResponse
    {
        /// <summary>
        /// BoardingManager treats false as a failure even when the HTTP code is OK.
        /// </summary>
        [JsonProperty("is_authorized")]
        public bool IsAuthorized { get; set; }

        [JsonProperty("account_id")]
        public int AccountId { get; set; }

        [JsonProperty("account_type")]
        public string AccountType { get; set; }

        [JsonProperty("account_wallet_public_key")]
        public string AccountWalletPublicKey { get; set; }

        [JsonProperty("is_tester")]
        public bool IsTester { get; set; }
    }
}
