/*
 * Requests text-to-speech audio and returns it as an MPEG AudioClip, or null. The backend URL
 * comes from the environment configuration. SpeechifyNew builds a JSON request from the text and a
 * voice, falling back to baseVoiceID. It posts the request with an auth header. It returns null
 * when no EnvironmentManager exists, TTS_URL is empty, or the download yields no result. The
 * constructor creates a cancellation source that Dispose cancels and releases.
 */
using System;
using System.Threading;
using SolriBex.EnvironmentManagement;
using SolriBex.Manager;
using SolriBex.Domain;
using SolriBex.Dojo.Domain;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Utilities.WebRequestRest;
using Debug = UnityEngine.Debug;
using System.Collections.Generic;

namespace SolriBex.Shared
{
    public class TTSManager
    {
        private bool isInited;
        private CancellationTokenSource cancellationTokenSource;
        private string baseVoiceID = "alloy";
        public TTSManager()
        {
            cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Call this once. A second call would cancel an already disposed source, which throws
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            cancellationTokenSource.Cancel();
            cancellationTokenSource.Dispose();
        }

        public async UniTask<AudioClip> SpeechifyNew(string text, string voiceID = "", CancellationToken cancellationToken = default)
        {
            // A null or empty voiceID both select the default voice "alloy".
            var voice = string.IsNullOrEmpty(voiceID) ? baseVoiceID : voiceID;
            var speechBackendRequest = new SpeechBackendTTSRequest();
            speechBackendRequest.text = text;
            speechBackendRequest.voice = voice;

            // Headers
            var headers = new Dictionary<string, string>
            {
                { "x-auth", "YOUR_TTS_AUTH_KEY" }
            };
            var parameters = new RestParameters(readOnlyHeaders: headers);


            var json = JsonConvert.SerializeObject(speechBackendRequest);
            // Without an EnvironmentManager, or with an empty TTS_URL, no request is sent and the
            // method returns null.
            if (EnvironmentManager.HasReference)
            {
                var url = EnvironmentManager.GetEnvironmentValue("TTS_URL");

                if (!string.IsNullOrEmpty(url))
                {
                    Debug.Log($"Requesting to: " + url);
                    var result =
                        await Rest.DownloadAudioClipAsync(url, AudioType.MPEG, postData: json,
                            parameters: parameters, cancellationToken: cancellationToken);

                    // A non-null response wrapper can still carry a null clip, which is returned
                    // as is.
                    if (result is not null)
                    {
                        return result.clip;
                    }

                    return null;
                }
            }
        
            return null;
        }
    }
}
