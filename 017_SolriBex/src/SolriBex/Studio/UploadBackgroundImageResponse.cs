/*
 * Upload reply that carries the URL of the stored background image.
 */
namespace SolriBex.Studio
{
    using Newtonsoft.Json;

    // Root response class
    public class UploadBackgroundImageResponse
    {
        [JsonProperty("image_url")]
        public string ImageUrl { get; set; }
    }
}
