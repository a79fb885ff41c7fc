/*
 * Holds one user's viewer preferences and converts them to and from JSON with Newtonsoft, with
 * each field mapped to a snake_case key; Deserialize builds an instance from text and Serialize
 * writes the current one back.
 */
using Newtonsoft.Json;
using SolriBex.DataManagement.Enum;
using System;

namespace SolriBex.Viewer.DataManagement.Data
{
    [Serializable]
    public class UserPref
    {
        [JsonProperty("user_name")]
        public string UserName = "GUEST";

        /// <summary>
        /// The password stays in memory only; it is not written with the other fields.
        /// </summary>
        [JsonIgnore]
        public string Password;

        [JsonProperty("nft_id")]
        public int NFtId;

        [JsonProperty("asset_listing")]
        public string AssetListing;

        [JsonProperty("user_access")]
        public UserAccess UserAccess = UserAccess.Guest;

        [JsonProperty("collection")]
        public NFTGroup Collection = NFTGroup.MUSEUM;

        [JsonProperty("json_source")]
        public JsonSource JsonSource = JsonSource.CLOUD;

        [JsonProperty("prefab_source")]
        public PrefabSource PrefabSource = PrefabSource.CLOUD;

        public static UserPref Deserialize(string json)
        {
            // Malformed text throws a JsonException.
            return JsonConvert.DeserializeObject<UserPref>(json);
        }
        public string Serialize(Formatting format)
        {
            // Formatting.Indented gives readable multi-line output, and Formatting.None gives one
            // compact line.
            return JsonConvert.SerializeObject(this, format);
        }
    }
}
