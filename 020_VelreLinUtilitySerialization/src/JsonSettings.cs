/*
 * Supplies one shared Newtonsoft serializer configuration that omits null-valued members and
 * registers ColorJsonConverter, and can install it as the library-wide default.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VelreLin.Utility.Serialization
{
    public static class JsonSettings
    {
        private static JsonSerializerSettings settings;
        /// <summary>
        /// JsonConvert.DefaultSettingsにJsonSettingsを適用する
        /// </summary>
        public static void Apply()
        {
            // The method itself is assigned, so every JsonConvert call without explicit settings
            // gets the same cached instance.
            JsonConvert.DefaultSettings = GetJsonSerializerSettings;
        }
        public static JsonSerializerSettings GetJsonSerializerSettings()
        {
            // The settings are built on first request and then reused, so any change made to the
            // returned object affects all callers.
            if (settings == null)
            {
                settings = new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    Converters = new List<JsonConverter>
                {
                    new ColorJsonConverter(),
                }
                };
            }

            return settings;
        }
    }
}
