/*
 * Login body pairing the challenge nonce and wallet public key with the signature the caller
 * supplies.
 */
namespace SolriBex.Studio
{
    using Newtonsoft.Json;

    public class LoginRequest
    {
        [JsonProperty("nonce")]
        public string Nonce { get; set; }

        [JsonProperty("wallet_public_key")]
        public string WalletPublicKey { get; set; }

        [JsonProperty("signature")]
        public string Signature { get; set; }
    }

}
