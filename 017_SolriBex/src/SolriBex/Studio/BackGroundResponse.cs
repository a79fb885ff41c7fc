/*
 * Models for listing background presets. A response wraps a list of background entries, and a
 * filter object turns its optional fields into query parameters.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SolriBex.Studio
{
    // Represents the overall backgrounds response
    public class BackgroundPresetResponse
    {
        /// <summary>
        /// Read from the "assets" key, but exposed as Backgrounds.
        /// </summary>
        [JsonProperty("assets")]
        public List<BackgroundData> Backgrounds { get; set; }

    }
    // Represents each background item
    public class BackgroundData
    {
        [JsonProperty("background")]
        public string Background { get; set; }

        [JsonProperty("background_type")]
        public string BackgroundType { get; set; }

        [JsonProperty("byte_symbol")]
        public string ByteSymbol { get; set; }
    }

    // Filters used when fetching backgrounds
    public class FetchBackgroundRequest
    {
        public string ByteSymbol { get; set; }

        public string BackgroundType { get; set; }

        /// <summary>
        /// Builds a new dictionary on each call and skips null or empty fields. With both fields
        /// unset the result is empty, and with only BackgroundType set it holds just the
        /// background_type key.
        /// </summary>
        public Dictionary<string, string> ToQueryParameters()
        {
            var queryParameters = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(ByteSymbol))
            {
                queryParameters.Add("byte_symbol", ByteSymbol);
            }

            if (!string.IsNullOrEmpty(BackgroundType))
            {
                queryParameters.Add("background_type", BackgroundType);
            }

            return queryParameters;
        }
    }
}
