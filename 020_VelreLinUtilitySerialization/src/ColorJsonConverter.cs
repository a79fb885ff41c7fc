using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace VelreLin.Utility.Serialization
{
    /// <summary>
    /// Writes a Color as [r, g, b, a], the float[] form the data classes store colours in, and reads
    /// it back; a missing alpha reads as 1.
    /// </summary>
    public class ColorJsonConverter : JsonConverter<Color>
    {
        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            writer.WriteValue(value.r);
            writer.WriteValue(value.g);
            writer.WriteValue(value.b);
            writer.WriteValue(value.a);
            writer.WriteEndArray();
        }

        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return existingValue;
            }

            var values = JArray.Load(reader);
            return new Color(
                values[0].Value<float>(),
                values[1].Value<float>(),
                values[2].Value<float>(),
                values.Count > 3 ? values[3].Value<float>() : 1f);
        }
    }
}
