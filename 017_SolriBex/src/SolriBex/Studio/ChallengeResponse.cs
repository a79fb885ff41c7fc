/*
 * Challenge reply holding the login message and nonce that Challenge hands to listeners.
 */
namespace SolriBex.Studio
{
    using Newtonsoft.Json;

    public class ChallengeResponse
    {
        [JsonProperty("login_message")]
        public string LoginMessage { get; set; }

        [JsonProperty("nonce")]
        public string Nonce { get; set; }
    }
}
