/*
 * JSON models for an account's bytes and their builds. A top-level response holds the wallet,
 * per-key byte totals and a list of builds. Each build carries nested personality, starter chat,
 * byte metadata and image records, and a struct carries the two background fields for a request.
 * Newtonsoft.Json maps each snake_case key onto a property, and none of these types contain logic.
 */
namespace SolriBex.Studio
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using Loyalty;

    // Main response structure
    [System.Serializable]
    public class BytesDataResponse
    {
        [JsonProperty("wallet")]
        public string Wallet { get; set; }

        /// <summary>
        /// A JSON object deserializes into this dictionary; if the key is missing, Newtonsoft.Json
        /// leaves the property null rather than empty.
        /// </summary>
        [JsonProperty("total_byte")]
        public Dictionary<string, int> TotalByte { get; set; }

        /// <summary>
        /// An integer count, read as sent.
        /// </summary>
        [JsonProperty("total_asset_ready")]
        public int TotalAssetReady { get; set; }

        /// <summary>
        /// The JSON key is named bytes, but each element deserializes as a Build; a missing key
        /// leaves the list null.
        /// </summary>
        [JsonProperty("bytes")]
        public List<Build> Bytes { get; set; }
    }

    // Request structure
    [System.Serializable]
    public struct BuildBackgroundRequest
    {
        /// <summary>
        /// Because this is a struct, each copy is independent, so setting Background on a copy
        /// leaves the original unchanged; it uses the same two keys as BackgroundData.
        /// </summary>
        [JsonProperty("background")]
        public string Background { get; set; }

        [JsonProperty("background_type")]
        public string BackgroundType { get; set; }
    }

    // Details of build and room
    [System.Serializable]
    public class BuildDetails
    {
        /// <summary>
        /// Pairs a full Build with the integer room id it belongs to.
        /// </summary>
        [JsonProperty("build")]
        public Build Build { get; set; }

        [JsonProperty("room_id")]
        public int RoomId { get; set; }
    }

    // Represents a build entry
    [System.Serializable]
    public class Build
    {
        /// <summary>
        /// Id and BuildId come from different JSON keys, and nothing here ties them together.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("build_name")]
        public string BuildName { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        /// <summary>
        /// ByteId and ByteSymbol are also present inside ByteData; the two copies are separate
        /// properties and are not kept in sync.
        /// </summary>
        [JsonProperty("byte_id")]
        public int ByteId { get; set; }

        [JsonProperty("byte_symbol")]
        public string ByteSymbol { get; set; }

        [JsonProperty("byte_name")]
        public string ByteName { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }

        [JsonProperty("age")]
        public int Age { get; set; }

        [JsonProperty("role")]
        public string Role { get; set; }

        [JsonProperty("exp")]
        public int Exp { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("is_active")]
        public bool IsActive { get; set; }

        [JsonProperty("is_primary")]
        public bool IsPrimary { get; set; }

        // Personality Traits
        [JsonProperty("introvert")]
        public int Introvert { get; set; }

        [JsonProperty("open")]
        public int Open { get; set; }

        [JsonProperty("agreeable")]
        public int Agreeable { get; set; }

        [JsonProperty("apathy")]
        public int Apathy { get; set; }

        [JsonProperty("spontaneous")]
        public int Spontaneous { get; set; }

        [JsonProperty("lively")]
        public int Lively { get; set; }

        [JsonProperty("dynamic_mood")]
        public bool DynamicMood { get; set; }

        [JsonProperty("response_length")]
        public int ResponseLength { get; set; }

        [JsonProperty("dialogue_style")]
        public string DialogueStyle { get; set; }

        [JsonProperty("knowledge_source")]
        public string KnowledgeSource { get; set; }

        /// <summary>
        /// Prompts is held as one string rather than a list.
        /// </summary>
        [JsonProperty("prompts")]
        public string Prompts { get; set; }

        [JsonProperty("voice_base")]
        public string VoiceBase { get; set; }

        [JsonProperty("voice_accent")]
        public string VoiceAccent { get; set; }

        [JsonProperty("voice_age")]
        public string VoiceAge { get; set; }

        [JsonProperty("voice_model")]
        public string VoiceModel { get; set; }

        /// <summary>
        /// LastUsed stays a string and is not parsed into a date type.
        /// </summary>
        [JsonProperty("last_used")]
        public string LastUsed { get; set; }

        [JsonProperty("background")]
        public string Background { get; set; }

        [JsonProperty("background_type")]
        public string BackgroundType { get; set; }

        [JsonProperty("total_knowledge")]
        public int TotalKnowledge { get; set; }

        [JsonProperty("total_memories")]
        public int TotalMemories { get; set; }

        [JsonProperty("sample_dialogue")]
        public string SampleDialogue { get; set; }

        [JsonProperty("greetings")]
        public string Greetings { get; set; }

        /// <summary>
        /// Each value carries its own Name in addition to the dictionary key, and nothing checks
        /// that the two match.
        /// </summary>
        [JsonProperty("personalities")]
        public Dictionary<string, Personality> Personalities { get; set; }

        [JsonProperty("is_custom_dialogue")]
        public bool IsCustomDialogue { get; set; }

        /// <summary>
        /// Each starter chat is an object wrapping one string, not a bare string.
        /// </summary>
        [JsonProperty("starter_chats")]
        public List<StarterChat> StarterChats { get; set; }

        [JsonProperty("voice_pitch")]
        public int VoicePitch { get; set; }

        [JsonProperty("build_id")]
        public int BuildId { get; set; }

        /// <summary>
        /// Nested byte metadata; a missing key leaves it null.
        /// </summary>
        [JsonProperty("byte_data")]
        public ByteData ByteData { get; set; }
    }

    // Personality structure
    [System.Serializable]
    public class Personality
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public int Value { get; set; }
    }

    // Starter chat structure
    [System.Serializable]
    public class StarterChat
    {
        /// <summary>
        /// Maps the JSON object's "value" key.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }
    }

    // Metadata related to the byte
    [System.Serializable]
    public class ByteData
    {
        [JsonProperty("byte_id")]
        public int ByteId { get; set; }

        [JsonProperty("byte_symbol")]
        public string ByteSymbol { get; set; }

        /// <summary>
        /// Identifies the token this byte derives from, alongside its own ByteId.
        /// </summary>
        [JsonProperty("original_token_symbol")]
        public string OriginalTokenSymbol { get; set; }

        [JsonProperty("original_token_id")]
        public int OriginalTokenId { get; set; }

        [JsonProperty("byte_gif_image")]
        public string ByteGifImage { get; set; }

        [JsonProperty("byte_image")]
        public ByteImage ByteImage { get; set; }

        [JsonProperty("background_color")]
        public string BackgroundColor { get; set; }

        [JsonProperty("color_mode")]
        public string ColorMode { get; set; }

        [JsonProperty("is_original_token_valid")]
        public bool IsOriginalTokenValid { get; set; }

        [JsonProperty("is_trial")]
        public bool IsTrial { get; set; }

        [JsonProperty("is_asset_ready")]
        public bool IsAssetReady { get; set; }

        /// <summary>
        /// Traits arrives as a raw string, while DeserializedTraits is read from its own key into
        /// the TraitsData type from the Loyalty namespace; neither is derived from the other here.
        /// </summary>
        [JsonProperty("traits")]
        public string Traits { get; set; }

        [JsonProperty("deserialized_traits")]
        public TraitsData DeserializedTraits { get; set; }
    }

    // Image metadata for a byte
    [System.Serializable]
    public class ByteImage
    {
        /// <summary>
        /// An integer size, read as sent.
        /// </summary>
        [JsonProperty("size")]
        public int Size { get; set; }

        [JsonProperty("png_url")]
        public string PngUrl { get; set; }

        [JsonProperty("cached_url")]
        public string CachedUrl { get; set; }

        [JsonProperty("content_type")]
        public string ContentType { get; set; }

        [JsonProperty("original_url")]
        public string OriginalUrl { get; set; }

        [JsonProperty("thumbnail_url")]
        public string ThumbnailUrl { get; set; }
    }

}
