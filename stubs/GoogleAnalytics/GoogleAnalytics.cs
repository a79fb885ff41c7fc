// Stand-in for DreamTeamMobile's Google Analytics singleton: no analytics service here; tracked events are held in memory, in order.
using System.Collections.Generic;
using UnityEngine;

namespace DreamTeamMobile
{
    public class GoogleAnalytics
    {
        private static GoogleAnalytics instance;

        public static GoogleAnalytics Instance => instance ??= new GoogleAnalytics();

        private readonly List<KeyValuePair<string, Dictionary<string, object>>> events = new List<KeyValuePair<string, Dictionary<string, object>>>();

        /// <summary>The events tracked so far: name and a copy of the parameters given.</summary>
        public IReadOnlyList<KeyValuePair<string, Dictionary<string, object>>> TrackedEvents => events;

        public void TrackEvent(string eventName, Dictionary<string, object> parameters = null)
        {
            events.Add(new KeyValuePair<string, Dictionary<string, object>>(eventName,
                parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters)));
            Debug.Log($"[GoogleAnalytics] {eventName}");
        }
    }
}
