/*
 * Posts tracking events to a fixed endpoint through RestHttp and returns the parsed reply together
 * with the HTTP status code.
 */
namespace SolriBex.Studio
{
    using SolriBex.Shared;
    using System;
    using System.Collections.Generic;
    using Cysharp.Threading.Tasks;

    public static class LiveTrackingDataAPI
    {
        const string DataURI = "https://api2.tracking-service.example/ms/events/track/";
        public const string TOKEN_ID = "Bearer <TRACKING_API_TOKEN>";

        /// <summary>
        /// Sends a tracking event to the live tracking service.
        /// </summary>
        public static async UniTask<(TrackingResponse, long)> SendLiveTrackingData(TrackingRequest request, Dictionary<string, string> customHeaders = null)
        {
            // Passes true and customHeaders to RestHttp.Post unchanged, so omitted headers are
            // forwarded as null.
            return await RestHttp.Post<TrackingRequest, TrackingResponse>(DataURI, request, true, customHeaders: customHeaders);
        }

    }
}
