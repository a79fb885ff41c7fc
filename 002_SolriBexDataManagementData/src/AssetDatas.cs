/*
 * Wraps a list of AssetData for JSON whose records sit under a top-level "data" key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SolriBex.DataManagement.Data
{
    [System.Serializable]
    public class AssetDatas
    {
        [JsonProperty("data")]
        public List<AssetData> Datas;

        public AssetDatas() { }
    }
}
