/*
 * Defines the JSON shapes exchanged over the websocket, serialized with Newtonsoft.Json.
 * WebsocketEvent carries only the event name under the key "event", and WebsocketEvent<T> adds a
 * typed data payload, so the name can be read from the base shape before T is chosen. The
 * remaining classes are request and result payloads whose public fields map to JSON keys by field
 * name unless a JsonProperty attribute says otherwise.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SolriBex.Dojo.Domain
{
    [Serializable]
    public class WebsocketEvent
    {
        [JsonProperty(PropertyName = "event")] public string eventName;
    }

    [Serializable]
    public class WebsocketEvent<T> : WebsocketEvent
    {
        public T data;
    }

    [Serializable]
    public class ChangeModeRequest
    {
        public int indexMode;
        /// <summary>
        /// Field initialisers supply defaults that Newtonsoft keeps when a key is absent: a
        /// ChangeModeRequest sent without smoothTime gets 0.5.
        /// </summary>
        public float smoothTime = 0.5f;
    }

    [Serializable]
    public class ChangeAvatarRequest
    {
        public string avatarID;
    }

    [Serializable]
    public class ChangeBackgroundImageRequest
    {
        public string imageUri;
    }

    [Serializable]
    public class ChangeBackgroundColorRequest
    {
        public string hexColor;
    }

    [Serializable]
    public class ToggleVoiceRequest
    {
        public bool isOn;
    }

    [Serializable]
    public class ChatbotUserInputRequest
    {
        public string message;
    }

    [Serializable]
    public class ChatbotVoiceRequest
    {
        public string voiceID;
        public string voice;
        public string emotion;
        public int voicePitch;
    }

    /// <summary>
    /// Uses snake_case keys, so JSON such as {"pan_x": 1} fills panX.
    /// </summary>
    [Serializable]
    public class StudioPosition
    {
        [JsonProperty("zoom")] public float zoom;

        [JsonProperty("rotation_x")] public float rotationX;

        [JsonProperty("rotation_y")] public float rotationY;

        [JsonProperty("pan_x")] public float panX;

        [JsonProperty("pan_y")] public float panY;
    }

    [Serializable]
    public class VoicePCMRequest
    {
        public string pcmBase64;
        /// <summary>
        /// Describes the PCM format of pcmBase64; when the format is omitted it defaults to 44100
        /// Hz, mono, 16-bit.
        /// </summary>
        public int sampleRate = 44100;
        public int channels = 1;
        public bool is16Bit = true;
    }

    [Serializable]
    public class StudioRecordVoiceRequest
    {
        public string voiceID;
        public int voicePitch;
        public List<string> voiceTexts = new List<string>();
    }

    [Serializable]
    public class SetEnvironmentRequest
    {
        public string environment;
        public string assetVersion;
    }

    [Serializable]
    public class StudioSetEmotionRequest
    {
        public string emotion;
    }

    [Serializable]
    public class CollectionSceneDepedency
    {
        public SolriBex.DataManagement.Enum.NFTGroup collection;
        public List<UnityEngine.GameObject> toActive;
    }

    [Serializable]
    public class ChatBotStreamResult
    {
        public string action;
        public List<string> content;
        public string debug;
        public string emotion;
        public string voice;
    }

    [Serializable]
    public class ChatBotRequest
    {
        public List<OpenAIChatCompletion> messages;
    }

    [Serializable]
    public class StreamAudioStartRequest
    {
        public string mode = "stream";
        public int sampleRate = 24000;     // sample rate of audio chunk
        public int channels = 1;           // 1=mono, 2=stereo
        public int bufferLength = 240_000; // Preferred buffer lenght from Unity e.g. 240000
    }
}
