/*
 * Stores sheet and user-login strings in a Unity asset; JsonIgnore keeps these fields out of
 * Json.NET output.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace SolriBex.GoogleSheet
{
    public class GoogleSheetSetting : ScriptableObject
    {
        [Header("=== Sheet URL ===")]
        [JsonIgnore]
        public string DataMain;

        [Header("=== User Login ===")]
        [JsonIgnore]
        public string UserLoginSheet;

        /// <summary>
        /// Has no header of its own, so the inspector lists it under User Login.
        /// </summary>
        [JsonIgnore]
        public string UserLogin;
    }
}
