/*
 * Serializable data holders passed between the speech code: cache and text-to-speech backend
 * requests, utterance text paired with its clip, voice and PCM creation jobs that each carry their
 * own cancellation source and completion callback, and the results of voice creation.
 */
using System;
using System.Threading;
using UnityEngine;

namespace SolriBex.Domain
{
    [Serializable]
    public class CacheRequest
    {
        public string voiceID;
        public string message;
        public string filePath;
    }
    
    [Serializable]
    public class SpeechBackendTTSRequest
    {
        public string text;
        public string voice;
    }

    [Serializable]
    public class UtteranceData
    {
        public string text;
        public AudioClip audio;
    }

    [Serializable]
    public class VoiceCreationRequest
    {
        public string taskID;
        public string message;
        public string voiceID;
        public bool global;
        public bool cache;
        public string actor;
        public CancellationTokenSource CancellationTokenSource;
        public bool aborted;
        public Action OnComplete;
    }

    [Serializable]
    public class PCMCreationRequest
    {
        public AudioClip clip;
        public bool global;

        public CancellationTokenSource CancellationTokenSource;
        public Action OnComplete;
    }


    [Serializable]
    public class VoiceCreationResult
    {
        public string taskID;
        public string message;
        public AudioClip clip;
        public bool global;
        public string actor;
    }
}
