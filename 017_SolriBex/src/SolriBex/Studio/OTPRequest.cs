/*
 * Body for requesting a one-time code by email address.
 */
namespace SolriBex.Studio
{
    using Newtonsoft.Json;

    public struct OTPRequest
    {
        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
