using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolriBex.Studio
{
    /// <summary>
    /// Sent through LiveTrackingDataAPI.SendLiveTrackingData. Metadata is a flat string-to-string
    /// map, so numbers or nested custom data must be turned into strings before sending. A null
    /// Metadata leaves out all custom fields.
    /// </summary>
    public class TrackingRequest
    {
        /// <summary>
        /// EVENT TYPE
        /// 
        /// What is the type of event being tracked?
        /// e.g page_view, button_click, form_submit, purchase, etc.
        /// </summary>
        [JsonProperty("event_type")]
        public string EventType { get; set; }

        /// <summary>
        /// What is the event name?
        /// eg 'button_click' -> 'toggled 3D rotation', 'Display Mode'
        /// </summary>
        [JsonProperty("event_name")]
        public string EventName { get; set; }

        /// <summary>
        /// 'studio_designing' - PC APP
        /// 'embed_player_designing' - MOBILE APP
        /// </summary>
        [JsonProperty("page_screen")]
        public string PageScreen { get; set; }

        /// <summary>
        /// What is the referring URL of the user?
        /// server.myapp.example
        /// </summary>
        [JsonProperty("referrer")]
        public string Referrer { get; set; }

        /// <summary>
        /// What is the title of the visited page?
        /// Designing, Background-Image
        /// </summary>
        [JsonProperty("page_title")]
        public string PageTitle { get; set; }

        /// <summary>
        /// Additional Data
        /// for custom fields
        /// </summary>
        [JsonProperty("metadata")]
        public Dictionary<string, string> Metadata { get; set; }
    }
}
