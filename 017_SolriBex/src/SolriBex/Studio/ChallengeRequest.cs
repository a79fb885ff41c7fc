/*
 * Body for the challenge call: just the wallet's public key.
 */
namespace SolriBex.Studio
{
    using Newtonsoft.Json;

    public class ChallengeRequest
    {
        [JsonProperty("wallet_public_key")]
        public string WalletPublicKey { get; set; }
    }
}
