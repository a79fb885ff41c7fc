/*
 * Stores ambience settings, a main light and a volume profile name, for JSON under snake_case
 * keys; both serialization hooks run the same check routine, and Copy builds a detached duplicate.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace SolriBex.DataManagement.Data
{
    [System.Serializable]
    public class AmbienceData
    {
        [JsonProperty("main_light")]
        public AmbienceLightData MainLight = new AmbienceLightData();

        [JsonProperty("volume_profile")]
        public string VolumeProfileName = "";

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            DataCheckAndFix();
        }

        [OnSerializing]
        private void OnSerializingMethod(StreamingContext context)
        {
            DataCheckAndFix();
        }

        private void DataCheckAndFix()
        {

        }

        public AmbienceData Copy()
        {
            // MainLight is copied through its own Copy, so editing the clone's light leaves this
            // one untouched.
            return new AmbienceData()
            {
                MainLight = MainLight.Copy(),
                VolumeProfileName = VolumeProfileName,
            };

        }
    }
}
