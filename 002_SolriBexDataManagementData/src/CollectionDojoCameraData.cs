/*
 * Groups the landscape and portrait camera rig settings under their JSON keys.
 */
using System;
using Newtonsoft.Json;

namespace SolriBex.DataManagement.Data
{
    [Serializable]
    public class CollectionDojoCameraData
    {
        [JsonProperty("lanscape_settings")] public DojoCameraData LandscapeData;
        [JsonProperty("potrait_settings")] public DojoCameraData PotraitData;
    }
}
