/*
 * Describes one preset override: its kind, an asset name, a setting name and type, and a value,
 * all kept as text. The kind is stored as a string and read through an enum property that falls
 * back to Override.
 */
using SolriBex.DataManagement.Enum;
using Newtonsoft.Json;
using UnityEngine;

namespace SolriBex.DataManagement.Data
{

    [System.Serializable]
    public class CharacterPresetDataItem
    {
        [JsonProperty("type")]
        private string dataType = CharacterPresetDataType.Override.ToString();
        [JsonIgnore]
        public CharacterPresetDataType DataType
        {
            // Parsed on every read. An unknown or null type logs an error and reads as Override,
            // but the stored string is left as it is.
            get
            {
                try
                {
                    return (CharacterPresetDataType)System.Enum.Parse(typeof(CharacterPresetDataType), dataType);
                }
                catch
                {
                    Debug.LogError("Cannot Parse CharacterPresetDataType in '" + dataType + "'");
                    return CharacterPresetDataType.Override;
                }
            }
            set => dataType = value.ToString();
        }

        /// <summary>
        /// These placeholder texts are what gets written for any field a caller never sets.
        /// </summary>
        [JsonProperty("asset_name")]
        public string AssetName = "asset name";
        [JsonProperty("setting_name")]
        public string SettingName = "setting name";
        [JsonProperty("setting_type")]
        public string SettingType = "setting type";
        [JsonProperty("value")]
        public string Value = "value";



        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
        }
        [System.Runtime.Serialization.OnSerializing]
        private void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
        }


        public CharacterPresetDataItem Copy()
        {
            // Copies the raw type string rather than going through DataType, so an unparsable type
            // is carried over without logging.
            return new CharacterPresetDataItem() { dataType = dataType, AssetName = AssetName, SettingName = SettingName, SettingType = SettingType, Value = Value };
        }


    }
}
