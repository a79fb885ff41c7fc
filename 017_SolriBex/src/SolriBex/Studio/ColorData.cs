/*
 * Value-type JSON pair of an integer id and a color string.
 */
namespace SolriBex.Studio
{
    using Newtonsoft.Json;

    public struct ColorData
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }
    }

}
