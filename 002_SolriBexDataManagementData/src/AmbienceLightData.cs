/*
 * Holds a light's intensity, color and two Euler angles (defaults 1, white, 50 and -30) for JSON
 * under snake_case keys; a check routine runs before serialization and after deserialization, and
 * Copy returns a duplicate.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using UnityEngine;

namespace SolriBex.DataManagement.Data
{
    [System.Serializable]
    public class AmbienceLightData
    {
        [JsonProperty("intensity")]
        public float Intensity = 1;

        [JsonProperty("color")]
        public Color Color = new Color(1, 1, 1, 1);

        [JsonProperty("eulerangle_x")]
        public float EulerAngleX = 50;

        [JsonProperty("eulerangle_y")]
        public float EulerAngleY = -30;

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

        public AmbienceLightData Copy()
        {
            // Color is a Unity struct, so plain assignment copies it and the clone shares no state
            // with this instance.
            return new AmbienceLightData()
            {
                Intensity=Intensity,
                Color=Color,
                EulerAngleX=EulerAngleX,
                EulerAngleY=EulerAngleY,
            };

        }
    }
}
