/*
 * Holds one token's metadata as read by Newtonsoft.Json, mapping the keys attributes,
 * collection_name and token_id onto these fields.
 */
using System;
using Newtonsoft.Json;
using SolriBex.DataManagement.Data;

namespace SolriBex.Viewer.Manager
{
    [Serializable]
    public class NftData
    {
        [JsonProperty("attributes")]
        public OpenSeaAttribute[] Attributes;

        [JsonProperty("collection_name")]
        public string CollectionID;

        [JsonProperty("token_id")]
        public int tokenID;
    }
}
