/*
 * JSON models for the list of uploaded background images, each with an id, an image URL and an
 * owning account id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SolriBex.Studio
{
    // Represents the overall backgrounds response
    public class BackgroundUploadedResponse
    {
        /// <summary>
        /// Deserialized from the background_images key.
        /// </summary>
        [JsonProperty("background_images")]
        public List<BackgroundImageData> BackgroundImages { get; set; }


    }
    // Represents each background item
    public class BackgroundImageData
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("image_url")]
        public string ImageUrl { get; set; }

        [JsonProperty("account_id")]
        public int AccountId { get; set; }
    }
}
