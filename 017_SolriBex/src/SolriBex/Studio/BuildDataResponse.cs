using Newtonsoft.Json;

namespace SolriBex.Studio
{
    /// <summary>
    /// Newtonsoft.Json matches the JsonProperty keys, so renaming these C# fields leaves the JSON
    /// mapping unchanged.
    /// </summary>
    [System.Serializable]
    public struct BuildDataResponse
    {
        [JsonProperty("byte_id")]
        public int BuildId;
        [JsonProperty("byte_id")]
        public int ByteId;
        [JsonProperty("byte_symbol")]
        public string ByteSymbol;
    }
}
