/*
 * Reply from the tracking endpoint, holding a single status string.
 */
namespace SolriBex.Studio
{
    using Newtonsoft.Json;

    public class TrackingResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
