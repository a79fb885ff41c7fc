using System.Collections.Generic;

namespace SolriBex.Studio
{
    public struct RecentColorsResponse
    {
        /// <summary>
        /// Colors stays null when the key is absent or null, so check it before iterating.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("byte_colors")]
        public List<ColorData> Colors;
    }
}
