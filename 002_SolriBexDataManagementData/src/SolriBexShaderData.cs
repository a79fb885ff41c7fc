/*
 * Holds one material's shader settings and moves them between three forms: a JSON record made from
 * plain fields and float arrays, a live Unity Material, and a copy of itself. The Material
 * constructor reads from a material after checking its shader name against the collection, and
 * turns integer mode properties back into names through the shared modeMappings tables.
 * ApplyToMaterial writes the other way. It first records in _isMaterialInitFromPreset whether this
 * is a preset pass, so that SetProperty and the mode writes can skip properties the material flags
 * with an "_Override" value of 1, and it then toggles keywords to match the booleans. Sticker
 * textures can also be pushed slot by slot through the static SetStickerTexture, which counts
 * filled slots per material index in a dictionary the caller keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolriBex.DataManagement.Enum;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;



namespace SolriBex.DataManagement.Data {

    /// <summary>
    /// Fields marked JsonProperty make up the saved record, while JsonIgnore members (override
    /// flags, textures, and the Color and Vector3 wrappers) exist only in memory. Newtonsoft builds
    /// instances through the public parameterless constructor, so its defaults stay in place for
    /// any key the JSON lacks.
    /// </summary>
    [Serializable]
    public class SolriBexShaderData {
        
        
        
        // CHANGE PROPERTY FROM THIS LINE & BELOW
        // === UNITY SHADER PROPERTIES ===
        [JsonProperty("debug_mode")] public string DebugMode;
        /// <summary>
        /// Defaults to -1. The Material constructor fills it from material.renderQueue, but
        /// ApplyToMaterial writes it to a shader property named "_RenderQueue", and only if the
        /// shader declares one.
        /// </summary>
        [JsonProperty("render_queue")] public int RenderQueue;
        /// <summary>
        /// The Override booleans here and below are not serialized; Copy carries most of them to
        /// the new instance along with the values.
        /// </summary>
        [JsonIgnore] public bool RenderQueueOverride;
        [JsonProperty("z_write")] public bool ZWrite;
        [JsonIgnore] public bool ZWriteOverride;
        [JsonProperty("z_test")] public string ZTest;
        [JsonIgnore] public bool ZTestOverride;
        [JsonProperty("cull_mode")] public string CullMode;
        [JsonIgnore] public bool CullModeOverride;
        [JsonIgnore] public bool OutCullModeOverride;
        [JsonIgnore] public Texture2D BaseTexture;
        /// <summary>
        /// The getter builds a new Color from the four-element backing array and the setter
        /// replaces that array with a new one, so a caller's Color never aliases stored data; for
        /// example, Color.white is stored as [1, 1, 1, 1].
        /// </summary>
        [JsonIgnore] public Color BaseTextureColor { get => Float4ToColor(baseTextureColor); set => baseTextureColor = ColorToFloat4(value); }
        /// <summary>
        /// JSON holds this colour as a bare array. The getter reads indexes 0 to 3, so a stored
        /// array needs at least four entries.
        /// </summary>
        [JsonProperty("base_teture_color")] private float[] baseTextureColor = new float[4];
        [JsonIgnore] public bool BaseTextureColorOverride;
        
        // Fake light
        [JsonProperty("fake_light_intensity")] public float FakeLightIntensity;
        /// <summary>
        /// Like the other Color wrappers, this keeps the JSON as an RGBA float array instead of a
        /// Unity struct.
        /// </summary>
        [JsonIgnore] public Color FakeLightAmbientColor { get => Float4ToColor(fakeLightAmbientColor); set => fakeLightAmbientColor = ColorToFloat4(value); }
        [JsonProperty("fake_light_ambient_color")] private float[] fakeLightAmbientColor = new float[4];
        /// <summary>
        /// Stored as three floats. The default (-0.5, -0.5, 0.6) is saved as [-0.5, -0.5, 0.6].
        /// </summary>
        [JsonIgnore] public Vector3 FakeLightDirection { get => Float3ToV3(fakeLightDirection); set => fakeLightDirection = Vector3ToFloat3(value); }
        [JsonProperty("fake_light_direction")] private float[] fakeLightDirection = new float[3];

        // Casted Shadow :X
        [JsonProperty("use_casted_shadow")] public bool UseCastedShadow;
        /// <summary>
        /// The default constructor assigns the backing array directly as [0, 0, 0, 0.5], which is
        /// black at half alpha.
        /// </summary>
        [JsonIgnore] public Color CastedShadowColor { get => Float4ToColor(castedShadowColor); set => castedShadowColor = ColorToFloat4(value); }
        [JsonProperty("casted_shadow_color")] private float[] castedShadowColor = new float[4];
        
        // Rim light
        [JsonProperty("use_textured_rim")] public bool UseTexturedRim;
        [JsonIgnore] public bool UseTexturedRimOverride;
        [JsonIgnore] public Color RimColor { get => Float4ToColor(rimColor); set => rimColor = ColorToFloat4(value); }
        [JsonProperty("rim_color")] private float[] rimColor = new float[4];
        [JsonIgnore] public bool RimColorOverride;
        [JsonProperty("rim_intensity")] public float RimIntensity;
        [JsonIgnore] public bool RimIntensityOverride;
        [JsonProperty("rim_power")] public float RimPower;
        [JsonIgnore] public bool RimPowOverride;
        [JsonProperty("rim_softness")] public float RimSoftness;
        [JsonIgnore] public bool RimSoftnessOverride;
        [JsonProperty("rim_shadow")] public float RimShadow;
        [JsonIgnore] public bool RimShadowOverride;
        [JsonProperty("rim_offset_x")] public float RimOffsetX;
        [JsonIgnore] public bool RimOffsetXOverride;
        [JsonProperty("rim_offset_y")] public float RimOffsetY;
        [JsonIgnore] public bool RimOffsetYOverride;

        // Specular
        [JsonProperty("use_textured_specular")] public bool UseTexturedSpecular;
        [JsonIgnore] public bool UseTexturedSpecularOverride;
        [JsonIgnore] public Color SpecularColor { get => Float4ToColor(specularColor); set => specularColor = ColorToFloat4(value); }
        [JsonProperty("specular_color")] private float[] specularColor = new float[4];
        [JsonIgnore] public bool SpecularColorOverride;
        [JsonProperty("specular_intensity")] public float SpecularIntensity;
        [JsonIgnore] public bool SpecularIntensityOverride;
        [JsonProperty("specular_pow")] public float SpecularPow;
        [JsonIgnore] public bool SpecularPowOverride;
        [JsonProperty("specular_softness")] public float SpecularSoftness;
        [JsonIgnore] public bool SpecularSoftnessOverride;

        // Shadow
        [JsonProperty("use_textured_shadow")] public bool UseTexturedShadow;
        [JsonIgnore] public bool UseTexturedShadowOverride;
        [JsonIgnore] public Color ShadowColor { get => Float4ToColor(shadowColor); set => shadowColor = ColorToFloat4(value); }
        [JsonProperty("shadow_color")] private float[] shadowColor = new float[4];
        [JsonIgnore] public bool ShadowColorOverride;
        [JsonProperty("shadow_intensity")] public float ShadowIntensity;
        [JsonIgnore] public bool ShadowIntensityOverride;
        [JsonProperty("shadow_pow")] public float ShadowPow;
        [JsonIgnore] public bool ShadowPowOverride;
        [JsonProperty("shadow_softness")] public float ShadowSoftness;
        [JsonIgnore] public bool ShadowSoftnessOverride;

        // Outline
        [JsonProperty("outline_cull_mode")] public string OutlineCullMode;
        [JsonIgnore] public bool OutlineCullModeOverride;
        [JsonIgnore] public bool OutlineStricktlyOutside;
        [JsonIgnore] public Color OutlineColor { get => Float4ToColor(outlineColor); set => outlineColor = ColorToFloat4(value); }
        [JsonProperty("outline_color")] private float[] outlineColor = new float[4];
        [JsonIgnore] public bool OutlineColorOverride;
        [JsonProperty("outline_thickness")] public float OutlineThickness;
        [JsonIgnore] public bool OutlineThicknessOverride;
        [JsonProperty("outline_z_offset")] public float OutlineZOffset;
        [JsonIgnore] public bool OutlineZOffsetOverride;
        /// <summary>
        /// Declared float, but the Material constructor reads it with GetInt, so it holds a whole
        /// number after loading. Writing it back goes through SetFloat, because SetProperty
        /// dispatches on the boxed float.
        /// </summary>
        [JsonProperty("outline_index")] public float OutlineIndex;
        [JsonIgnore] public bool OutlineIndexOverride;
        [JsonProperty("body_index")] public float BodyIndex;
        [JsonIgnore] public bool BodyIndexOverride;


        // Additional Stickers
        [JsonProperty("use_additional_stickers")] public bool UseAdditionalStickers;
        /// <summary>
        /// ApplyToMaterial replaces both sticker fields with whatever the material already holds,
        /// so stickers reach a material through SetStickerTexture rather than through these fields.
        /// </summary>
        [JsonIgnore] public Texture2D StickerTexture1;
        [JsonIgnore] public Texture2D StickerTexture2;

        // BK - Live 2D
        [JsonIgnore] public bool UseLive2D;
        /// <summary>
        /// Filled by the Material constructor only when the material name contains "bk" and its
        /// Live 2D flag reads as on.
        /// </summary>
        [JsonIgnore] public Texture2D LiveRenderTexture;







        private const string SHADER_NAME = "Tordelio/URP/Opaque/[]Shader";

        /// <summary>
        /// The "[]" placeholder is replaced by the collection name, e.g. a value named X gives
        /// "Tordelio/URP/Opaque/XShader"; both reading and applying require an exact match.
        /// </summary>
        public static string ShaderName(NFTGroup collection) {
            // The collection's enum name is substituted into the template. The Material
            // constructor logs a warning on a mismatch, while ApplyToMaterial returns silently.
            return SHADER_NAME.Replace("[]", collection.ToString());
        }
        
        ///////////////////////// KEYWORDS /////////////////////////
        
        public static readonly string[] DEBUG_MODE = new[] { "NODEBUG", "TEX", "TATOO", "RIMLIGHT", "SPECULAR", "SHADOW", "NORMNAL" };
        /// <summary>
        /// The cull arrays hold the same names but sit under separate mapping keys, so each mode
        /// table can change without affecting the other.
        /// </summary>
        public static readonly string[] CUL_MODE = new[] { "Off", "Front", "Back" };
        public static readonly string[] OUTLINE_CUL_MODE = new[] { "Off", "Front", "Back" };
        /// <summary>
        /// Nine entries, so valid stored values run from 0 to 8; for example, the default "LEqual"
        /// is stored as 4.
        /// </summary>
        public static readonly string[] Z_TEST = new[] { "Disabled", "Never", "Less", "Equal", "LEqual", "Greater", "NotEqual", "GEqual", "Always" };
        
        // Property Keywords
        private const string PROP_RENDER_QUEUE            = "_RenderQueue";
        /// <summary>
        /// "_DEBUG" is both the integer property for the debug mode and the prefix of the debug
        /// keywords.
        /// </summary>
        private const string PROP_DEBUG                   = "_DEBUG";
        /// <summary>
        /// The KEYWORD_ constants are lookup keys into modeMappings, not shader keywords.
        /// </summary>
        private const string KEYWORD_DEBUG_MODE           = "DEBUG_MODE";

        private const string KEYWORD_CULL_MODE            = "CUL_MODE";
        private const string PROP_CULL_MODE               = "_CullMode";
        /// <summary>
        /// Depth writing is stored as an integer, 0 or 1.
        /// </summary>
        private const string PROP_Z_WRITE                 = "_ZWriting";

        private const string PROP_Z_TEST                  = "_ZTesting";
        private const string KEYWORD_Z_TEST               = "Z_TEST";

        private const string PROP_MAIN_TEX                = "_MainTex";
        private const string PROP_COLOR                   = "_Color";

        private const string PROP_AMBIENT_COLOR           = "_AmbientColor";
        private const string PROP_FAKE_LIGHT_INTENSITY    = "_FakeLightIntensity";
        private const string PROP_FAKE_LIGHT_DIR          = "_FakeLightDirection";

        private const string PROP_USE_TEXTURED_RIM        = "_UseTexturedRim";
        private const string PROP_RIM_COLOR               = "_RimColor";
        private const string PROP_RIM_INTENSITY           = "_RimIntensity";
        private const string PROP_RIM_POW                 = "_RimPow";
        private const string PROP_RIM_SOFTNESS            = "_RimSoftness";
        private const string PROP_RIM_SHADOW              = "_RimShadow";
        private const string PROP_RIM_OFFSET_X            = "_RimOffsetX";
        private const string PROP_RIM_OFFSET_Y            = "_RimOffsetY";

        private const string PROP_USE_TEXTURED_SPECULAR   = "_UseTexturedSpecular";
        private const string PROP_SPECULAR_COLOR          = "_SpecularColor";
        private const string PROP_SPECULAR_INTENSITY      = "_SpecularIntensity";
        private const string PROP_SPECULAR_POW            = "_SpecularPow";
        private const string PROP_SPECULAR_SOFTNESS       = "_SpecularSoftness";

        private const string PROP_USE_TEXTURED_SHADOW     = "_UseTexturedShadow";
        private const string PROP_SHADOW_COLOR            = "_ShadowColor";
        private const string PROP_SHADOW_INTENSITY        = "_ShadowIntensity";
        private const string PROP_SHADOW_POW              = "_ShadowPow";
        private const string PROP_SHADOW_SOFTNESS         = "_ShadowSoftness";

        private const string PROP_OUTLINE_CULL_MODE       = "_OutCullMode";
        private const string KEYWORD_OUTLINE_CULL_MODE    = "OUTLINE_CUL_MODE";
        private const string PROP_OUTLINE_COLOR           = "_OutlineColor";
        private const string PROP_OUTLINE_THICKNESS       = "_OutlineThickness";
        private const string PROP_OUTLINE_ZOFFSET         = "_OutlineZOffset";
        private const string PROP_OUTLINE_INDEX           = "_OutlineIndex";
        private const string PROP_BODY_INDEX              = "_BodyIndex";

        private const string PROP_USE_LIVE_2D             = "_UseLive2D";
        private const string PROP_LIVE_RENDER_TEXTURE     = "_Add_Live_Render_Texture";

        private const string PROP_USE_ADDITIONAL_STICKERS = "_UseAdditionalStickers";
        private const string PROP_STICKER_TEX_1           = "_Add_Sticker_Texture_1";
        private const string PROP_STICKER_TEX_2           = "_Add_Sticker_Texture_2";

        /// <summary>
        /// Maps each mode set to a name-to-index table. Built once per type, it is shared by
        /// SetMode for writing and GetMode for reading.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, int>> modeMappings = new() {
            { KEYWORD_DEBUG_MODE, CreateMapping(DEBUG_MODE) },
            { KEYWORD_CULL_MODE, CreateMapping(CUL_MODE) },
            { KEYWORD_OUTLINE_CULL_MODE, CreateMapping(OUTLINE_CUL_MODE) },
            { KEYWORD_Z_TEST, CreateMapping(Z_TEST) },
        };
        
        /// <summary>
        /// Builds a name-to-index table. If a name repeated, the later index would win, because the
        /// indexer assignment overwrites.
        /// </summary>
        private static Dictionary<string, int> CreateMapping(string[] modes) {
            var mapping = new Dictionary<string, int>();
            for (int i = 0; i < modes.Length; i++) {
                mapping[modes[i]] = i;
            }
            return mapping;
        }
        
        /// <summary>
        /// Defaults used for a fresh record and, through Newtonsoft, for any key the JSON omits.
        /// </summary>
        public SolriBexShaderData() {
            DebugMode = DEBUG_MODE[0];
            RenderQueue = -1;
            ZWrite = false;
            // Index 4 is "LEqual", CUL_MODE[2] is "Back", and the outline cull mode below is
            // OUTLINE_CUL_MODE[1], "Front".
            ZTest = Z_TEST[4];
            CullMode = CUL_MODE[2];
            
            BaseTextureColor = Color.white;
            FakeLightAmbientColor = Color.white;
            FakeLightIntensity = 1;
            FakeLightDirection = new Vector3(-0.5f, -0.5f, 0.6f);
            
            UseCastedShadow = false;
            // The array is assigned directly rather than through the CastedShadowColor setter;
            // both would store the same four floats.
            castedShadowColor = new[] { 0f, 0f, 0f, 0.5f };
            
            UseTexturedRim = true;
            RimColor = Color.white;
            RimIntensity = .1f;
            RimPower = .35f;
            RimSoftness = 0f;
            RimShadow = 0;
            RimOffsetX = 1;
            RimOffsetY = -1;
            
            UseTexturedSpecular = true;
            SpecularColor = Color.white;
            SpecularIntensity = .1f;
            SpecularPow = .02f;
            SpecularSoftness = 0f;

            UseTexturedShadow = true;
            // A mid grey at full alpha, stored as [0.5, 0.5, 0.5, 1].
            ShadowColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            ShadowIntensity = 1;
            ShadowPow = 0;
            ShadowSoftness = 0f;
            
            OutlineCullMode = OUTLINE_CUL_MODE[1];
            OutlineColor = Color.black;
            OutlineThickness = 2.5f;
            OutlineZOffset = 0.1f;
            OutlineIndex = 1;
            BodyIndex = 0;
            
            UseAdditionalStickers = false;
            
            UseLive2D = false;
        }

        /// <summary>
        /// The object initializer runs the default constructor first and then assigns each member.
        /// The Color properties pass through their setters, so the copy gets its own arrays, while
        /// the Texture2D references are shared with this instance.
        /// </summary>
        public SolriBexShaderData Copy() {
            return new SolriBexShaderData {
                BaseTexture = BaseTexture,
                BaseTextureColor = BaseTextureColor,
                BaseTextureColorOverride = BaseTextureColorOverride,

                FakeLightAmbientColor = FakeLightAmbientColor,
                FakeLightIntensity = FakeLightIntensity,
                FakeLightDirection = FakeLightDirection,
                
                UseCastedShadow = UseCastedShadow,
                CastedShadowColor = CastedShadowColor,
                
                UseTexturedRimOverride = UseTexturedRimOverride,
                RimColorOverride = RimColorOverride,
                RimIntensityOverride = RimIntensityOverride,
                RimPowOverride = RimPowOverride,
                RimSoftnessOverride = RimSoftnessOverride,
                RimShadowOverride = RimShadowOverride,
                RimOffsetXOverride = RimOffsetXOverride,
                RimOffsetYOverride = RimOffsetYOverride,
                
                UseTexturedRim = UseTexturedRim,
                RimColor = RimColor,
                RimIntensity = RimIntensity,
                RimPower = RimPower,
                RimSoftness = RimSoftness,
                RimShadow = RimShadow,
                RimOffsetX = RimOffsetX,
                RimOffsetY = RimOffsetY,
                
                UseTexturedSpecularOverride = UseTexturedSpecularOverride,
                SpecularColorOverride = SpecularColorOverride,
                SpecularIntensityOverride = SpecularIntensityOverride,
                SpecularPowOverride = SpecularPowOverride,
                SpecularSoftnessOverride = SpecularSoftnessOverride,
                
                UseTexturedSpecular = UseTexturedSpecular,
                SpecularColor = SpecularColor,
                SpecularIntensity = SpecularIntensity,
                SpecularPow = SpecularPow,
                SpecularSoftness = SpecularSoftness,
                
                UseTexturedShadowOverride = UseTexturedShadowOverride,
                ShadowColorOverride = ShadowColorOverride,
                ShadowIntensityOverride = ShadowIntensityOverride,
                ShadowPowOverride = ShadowPowOverride,
                ShadowSoftnessOverride = ShadowSoftnessOverride,
                
                UseTexturedShadow = UseTexturedShadow,
                ShadowColor = ShadowColor,
                ShadowIntensity = ShadowIntensity,
                ShadowPow = ShadowPow,
                ShadowSoftness = ShadowSoftness,
                
                OutlineCullModeOverride = OutlineCullModeOverride,
                OutlineColorOverride = OutlineColorOverride,
                OutlineThicknessOverride = OutlineThicknessOverride,
                OutlineZOffsetOverride = OutlineZOffsetOverride,
                OutlineIndexOverride = OutlineIndexOverride,
                BodyIndexOverride = BodyIndexOverride,
                
                OutlineColor = OutlineColor,
                OutlineThickness = OutlineThickness,
                OutlineZOffset = OutlineZOffset,
                OutlineIndex = OutlineIndex,
                BodyIndex = BodyIndex,
                
                UseAdditionalStickers = UseAdditionalStickers,
                StickerTexture1 = StickerTexture1,
                StickerTexture2 = StickerTexture2,
                
                UseLive2D = UseLive2D,
                LiveRenderTexture = LiveRenderTexture,
                
                // Overrides from preset
                RenderQueueOverride = RenderQueueOverride,
                CullModeOverride = CullModeOverride,
                OutCullModeOverride = OutCullModeOverride,
                
                DebugMode = DebugMode,
                RenderQueue = RenderQueue,
                ZTest = ZTest,
                ZWrite = ZWrite,
                CullMode = CullMode,
                OutlineCullMode = OutlineCullMode
            };
        }
        
        // Load shader data from object
        public SolriBexShaderData(NFTGroup collection, Material material) {
            // Check if material is using the correct shader
            if (material.shader.name != ShaderName(collection)) {
                // This early return leaves every field at its type default, because this
                // constructor does not chain to the parameterless one. Strings are null, numbers
                // are 0, and the colour arrays are all zeros.
                Debug.LogWarning("Target material (" + material.name + ") is not using " + ShaderName(collection) + ": " + material.shader.name + ";");
                return;
            }

            // Material settings overrides the collection preset
            _isMaterialInitFromPreset = false;
            
            // Read all properties from the material and apply them to the local shader data
            DebugMode = GetMode(material, PROP_DEBUG, KEYWORD_DEBUG_MODE);
            // Read from the material's render queue rather than from the "_RenderQueue" shader
            // property that ApplyToMaterial writes.
            RenderQueue = material.renderQueue;
            // GetMode turns the stored integer into a name, so a value of 4 becomes "LEqual". An
            // unknown value gives null and a warning.
            ZTest = GetMode(material, PROP_Z_TEST, KEYWORD_Z_TEST);
            // An integer flag compared against 0.5, so 1 reads as true and 0 as false.
            ZWrite = material.GetInt(PROP_Z_WRITE) > 0.5f;
            CullMode = GetMode(material, PROP_CULL_MODE, KEYWORD_CULL_MODE);
            
            // GetColor fills the backing array through the setter, so the record stores fresh
            // floats.
            BaseTextureColor = material.GetColor(PROP_COLOR);
            
            FakeLightAmbientColor = material.GetColor(PROP_AMBIENT_COLOR);
            FakeLightIntensity = material.GetFloat(PROP_FAKE_LIGHT_INTENSITY);
            // GetVector returns a Vector4. The implicit conversion to Vector3 drops w, which
            // ApplyToMaterial writes back as 0.
            FakeLightDirection = material.GetVector(PROP_FAKE_LIGHT_DIR);
            
            // Toggle floats count as on above 0.5, so 1 is true and 0 is false.
            UseTexturedRim = material.GetFloat(PROP_USE_TEXTURED_RIM) > 0.5f;
            RimColor = material.GetColor(PROP_RIM_COLOR);
            RimIntensity = material.GetFloat(PROP_RIM_INTENSITY);
            RimPower = material.GetFloat(PROP_RIM_POW);
            RimSoftness = material.GetFloat(PROP_RIM_SOFTNESS);
            RimShadow = material.GetFloat(PROP_RIM_SHADOW);
            RimOffsetX = material.GetFloat(PROP_RIM_OFFSET_X);
            RimOffsetY = material.GetFloat(PROP_RIM_OFFSET_Y);
            
            UseTexturedSpecular = material.GetFloat(PROP_USE_TEXTURED_SPECULAR) > 0.5f;
            SpecularColor = material.GetColor(PROP_SPECULAR_COLOR);
            SpecularIntensity = material.GetFloat(PROP_SPECULAR_INTENSITY);
            SpecularPow = material.GetFloat(PROP_SPECULAR_POW);
            SpecularSoftness = material.GetFloat(PROP_SPECULAR_SOFTNESS);
            
            UseTexturedShadow = material.GetFloat(PROP_USE_TEXTURED_SHADOW) > 0.5f;
            ShadowColor = material.GetColor(PROP_SHADOW_COLOR);
            ShadowIntensity = material.GetFloat(PROP_SHADOW_INTENSITY);
            ShadowPow = material.GetFloat(PROP_SHADOW_POW);
            ShadowSoftness = material.GetFloat(PROP_SHADOW_SOFTNESS);
            
            OutlineCullMode = GetMode(material, PROP_OUTLINE_CULL_MODE, KEYWORD_OUTLINE_CULL_MODE);
            OutlineColor = material.GetColor(PROP_OUTLINE_COLOR);
            OutlineThickness = material.GetFloat(PROP_OUTLINE_THICKNESS);
            OutlineZOffset = material.GetFloat(PROP_OUTLINE_ZOFFSET);
            OutlineIndex = material.GetInt(PROP_OUTLINE_INDEX);
            BodyIndex = material.GetInt(PROP_BODY_INDEX);
            
            // The "as" casts give null when a slot holds a texture that is not a Texture2D.
            StickerTexture1 = material.GetTexture(PROP_STICKER_TEX_1) as Texture2D;
            StickerTexture2 = material.GetTexture(PROP_STICKER_TEX_2) as Texture2D;
            // Stickers count as in use if the flag is on or either sticker slot holds a Texture2D.
            UseAdditionalStickers = material.GetFloat(PROP_USE_ADDITIONAL_STICKERS) > 0.5f || StickerTexture1 != null || StickerTexture2 != null;

            // If the material is for body, the material reads an additional values
            if (!material.name.Contains("bk")) return;
            
            // Live 2D state is read only for these materials, and its texture only when the flag
            // reads as on.
            UseLive2D = material.GetFloat(PROP_USE_LIVE_2D) > 0.5f;
            if (UseLive2D) LiveRenderTexture = material.GetTexture(PROP_LIVE_RENDER_TEXTURE) as Texture2D;
        }
        
        
        /// <summary>
        /// Fills the next free sticker slot of materials[materialIndex], so materialIndex must be a
        /// valid index. The caller owns textureStickerCountMap and must pass the same dictionary on
        /// every call, because it counts how many slots each material has already filled.
        /// </summary>
        public static void SetStickerTexture(Material[] materials, int materialIndex, Texture stickerTexture, Dictionary<int, int> textureStickerCountMap)
        {
            // The first call for a material starts its count at 0.
            if (!textureStickerCountMap.ContainsKey(materialIndex)) {
                textureStickerCountMap[materialIndex] = 0;
            }

            Material mat = materials[materialIndex];
            string keyword = "USE_ADDITIONAL_STICKERS";
            string property = PROP_USE_ADDITIONAL_STICKERS;
            // The slot name comes from the count: a count of 0 gives "_Add_Sticker_Texture_1", 1
            // gives "_2" and 2 gives "_3". The HasTexture check below decides whether that slot
            // exists.
            string textureProperty = "_Add_Sticker_Texture_" + (textureStickerCountMap[materialIndex] + 1);

            // The keyword is enabled before any check, so it stays enabled even if a later check
            // returns early.
            mat.EnableKeyword(keyword);
            Debug.Log("SHADER KEYWORD:\n- " + string.Join("\n- ", mat.shaderKeywords));

            // Reads the material's active keyword list back to confirm that enabling took effect.
            if (!mat.shaderKeywords.Contains(keyword)) {
                Debug.LogError("'" + keyword + "' not found on shader: " + mat.shader.name);
                return;
            }

            if (!mat.HasFloat(property)) {
                Debug.LogError("'" + property + "' not found on shader: " + mat.shader.name);
                return;
            }
            // Sets the stickers flag to 1 directly, without the preset override check.
            mat.SetInt(property, 1);

            
            if (!mat.HasTexture(textureProperty)) {
                Debug.LogError("'" + textureProperty + "' not found on shader: " + mat.shader.name);
                return;
            }
            Debug.Log("STICKER >>>> " + stickerTexture);
            mat.SetTexture(textureProperty, stickerTexture);
            
            // The count rises only after a successful assignment, so a failing slot name is
            // rebuilt on the next call.
            textureStickerCountMap[materialIndex]++;
        }

        
        
        /// <summary>
        /// Writes this record into the material. The setFromCollectionPreset argument becomes the
        /// instance state that SetProperty consults through ShouldUpdateProperty, so it must be
        /// stored before any write. Passing true lets material-side "_Override" flags block
        /// individual properties.
        /// </summary>
        public void ApplyToMaterial(NFTGroup collection, Material material, bool setFromCollectionPreset = false) {
            // Check if material is using the correct shader
            if (material.shader.name != ShaderName(collection)) {
                // Returns silently when the shader does not match, so nothing is changed.
                return;
            }

            // Collection preset SHOULD NOT override material settings
            _isMaterialInitFromPreset = setFromCollectionPreset;
            
            // Properties and mode
            SetProperty(material, PROP_RENDER_QUEUE, RenderQueue);
            
            // Whether the debug mode is written depends on the override flag of "_RenderQueue".
            // SetMode then writes without checking HasProperty.
            if (ShouldUpdateProperty(material, PROP_RENDER_QUEUE))
                SetMode(material, PROP_DEBUG, KEYWORD_DEBUG_MODE, DebugMode);
            // Mode writes check ShouldUpdateProperty here, because SetMode does not do so itself.
            if (ShouldUpdateProperty(material, PROP_Z_TEST))
                SetMode(material, PROP_Z_TEST, KEYWORD_Z_TEST, ZTest);
            
            // The ternary boxes an int, so SetProperty dispatches to SetInt.
            SetProperty(material, PROP_Z_WRITE, ZWrite ? 1 : 0);
            
            if (ShouldUpdateProperty(material, PROP_CULL_MODE))
                SetMode(material, PROP_CULL_MODE, KEYWORD_CULL_MODE, CullMode);
            
            // Main material properties
            if (BaseTexture != null) SetProperty(material, PROP_MAIN_TEX, BaseTexture);
            // Colour and float values below pass through SetProperty, which skips properties the
            // shader lacks and, in a preset pass, properties the material marks as overridden.
            SetProperty(material, PROP_COLOR, BaseTextureColor);
            
            SetProperty(material, PROP_AMBIENT_COLOR, FakeLightAmbientColor);
            SetProperty(material, PROP_FAKE_LIGHT_INTENSITY, FakeLightIntensity);
            // Widened to a Vector4 with w = 0 because SetProperty has no Vector3 case and would
            // otherwise log a warning and set nothing.
            SetProperty(material, PROP_FAKE_LIGHT_DIR, new Vector4(FakeLightDirection.x, FakeLightDirection.y, FakeLightDirection.z, 0));
            
            // Booleans become 1 or 0 and are written with SetInt.
            SetProperty(material, PROP_USE_TEXTURED_RIM, UseTexturedRim ? 1 : 0);
            SetProperty(material, PROP_RIM_COLOR, RimColor);
            SetProperty(material, PROP_RIM_INTENSITY, RimIntensity);
            SetProperty(material, PROP_RIM_POW, RimPower);
            SetProperty(material, PROP_RIM_SOFTNESS, RimSoftness);
            SetProperty(material, PROP_RIM_SHADOW, RimShadow);
            SetProperty(material, PROP_RIM_OFFSET_X, RimOffsetX);
            SetProperty(material, PROP_RIM_OFFSET_Y, RimOffsetY);
            
            SetProperty(material, PROP_USE_TEXTURED_SPECULAR, UseTexturedSpecular ? 1 : 0);
            SetProperty(material, PROP_SPECULAR_COLOR, SpecularColor);
            SetProperty(material, PROP_SPECULAR_INTENSITY, SpecularIntensity);
            SetProperty(material, PROP_SPECULAR_POW, SpecularPow);
            SetProperty(material, PROP_SPECULAR_SOFTNESS, SpecularSoftness);
            
            SetProperty(material, PROP_USE_TEXTURED_SHADOW, UseTexturedShadow ? 1 : 0);
            SetProperty(material, PROP_SHADOW_COLOR, ShadowColor);
            SetProperty(material, PROP_SHADOW_INTENSITY, ShadowIntensity);
            SetProperty(material, PROP_SHADOW_POW, ShadowPow);
            SetProperty(material, PROP_SHADOW_SOFTNESS, ShadowSoftness);
            
            // Outline cull uses the same override-gated mode write as the main cull mode.
            if (ShouldUpdateProperty(material, PROP_OUTLINE_CULL_MODE))
                SetMode(material, PROP_OUTLINE_CULL_MODE, KEYWORD_OUTLINE_CULL_MODE, OutlineCullMode);
            SetProperty(material, PROP_OUTLINE_COLOR, OutlineColor);
            SetProperty(material, PROP_OUTLINE_THICKNESS, OutlineThickness);
            SetProperty(material, PROP_OUTLINE_ZOFFSET, OutlineZOffset);
            // OutlineIndex and BodyIndex are floats here, so they are written with SetFloat.
            SetProperty(material, PROP_OUTLINE_INDEX, OutlineIndex);
            SetProperty(material, PROP_BODY_INDEX, BodyIndex);
            
            // The material's current sticker slots replace this record's fields before being
            // written back, so the textures held here never win over the material's.
            StickerTexture1 = material.GetTexture(PROP_STICKER_TEX_1) as Texture2D;
            StickerTexture2 = material.GetTexture(PROP_STICKER_TEX_2) as Texture2D;
            if (StickerTexture1 != null) SetProperty(material, PROP_STICKER_TEX_1, StickerTexture1);
            if (StickerTexture2 != null) SetProperty(material, PROP_STICKER_TEX_2, StickerTexture2);
            // Derived only from texture presence. For example, one filled slot gives true and
            // writes 1; two empty slots give false and write 0.
            UseAdditionalStickers = StickerTexture1 != null || StickerTexture2 != null;
            SetProperty(material, PROP_USE_ADDITIONAL_STICKERS, UseAdditionalStickers ? 1 : 0);
 
            // Apply shader KEYWORDS based on material settings
            ApplyShaderKeywords(material);

            // If the material is for body (BK), the material reads an additional values
            if (!material.name.Contains("bk")) return;
            
            // ApplyShaderKeywords has already set UseLive2D to true for any "bk" material, so this
            // writes 1 for every material that reaches this line.
            SetProperty(material, PROP_USE_LIVE_2D, UseLive2D ? 1 : 0);
            // The Live 2D texture is written only when one is held.
            if (LiveRenderTexture != null) SetProperty(material, PROP_LIVE_RENDER_TEXTURE, LiveRenderTexture);
        }
        

        
        
        /////////////////////////// OVERRIDE UTILITY METHOD ///////////////////////////

        public void SetShaderOverrideProperty(Material material, string shaderProperty, object value, bool isPresetOverriden = true) {
            // Acts only on shaders that declare a matching "<property>_Override" entry, and
            // returns without writing anything otherwise.
            var propertyToCheck = shaderProperty + "_Override";
            if (!material.HasProperty(propertyToCheck)) return;
            // Setting the flag to 1 makes later preset passes skip this property through
            // HasOverrideForShaderProperty; passing false sets it to 0 and lets presets write it
            // again.
            material.SetInt(propertyToCheck, isPresetOverriden ? 1 : 0);

            // The value is written without consulting ShouldUpdateProperty, so it always lands
            // once the flag property exists.
            switch (value) {
                case int intValue:
                    material.SetInt(shaderProperty, intValue);
                    break;
                case float floatValue:
                    material.SetFloat(shaderProperty, floatValue);
                    break;
                case Color colorValue:
                    material.SetColor(shaderProperty, colorValue);
                    break;
                case Vector4 vector4Value:
                    material.SetVector(shaderProperty, vector4Value);
                    break;
                case Texture textureValue:
                    material.SetTexture(shaderProperty, textureValue);
                    break;
                default:
                    Debug.LogWarning($"Unsupported shader property type for '{shaderProperty}' in material '{material.name}'.");
                    break;
            }
        }
        
        /// <summary>
        /// The general write path. It does nothing for a property the shader lacks, and passing
        /// false as the last argument bypasses the preset override check.
        /// </summary>
        public void SetProperty(Material material, string shaderProperty, object value, bool checkShouldUpdateProperty = true) {
            if (!material.HasProperty(shaderProperty))
                return;
            // Delegates to ShouldUpdateProperty, which only blocks writes during a preset pass.
            if ((checkShouldUpdateProperty && !ShouldUpdateProperty(material, shaderProperty)))
                return;

            // Dispatches on the runtime type of the boxed value, so the caller must pass the exact
            // type. A double such as 2.5 or a Vector3 falls to the warning and nothing is set.
            switch (value) {
                case int intValue:
                    material.SetInt(shaderProperty, intValue);
                    break;
                case float floatValue:
                    material.SetFloat(shaderProperty, floatValue);
                    break;
                case Color colorValue:
                    material.SetColor(shaderProperty, colorValue);
                    break;
                case Vector4 vector4Value:
                    material.SetVector(shaderProperty, vector4Value);
                    break;
                case Texture textureValue:
                    material.SetTexture(shaderProperty, textureValue);
                    break;
                default:
                    Debug.LogWarning($"Unsupported shader property type for '{shaderProperty}' in material '{material.name}'.");
                    break;
            }
        }
        
        /// <summary>
        /// Looks up the mode name's index and writes it as an integer; for example, ZTest "Less"
        /// writes 2.
        /// </summary>
        private void SetMode(Material material, string shaderProperty, string mappingKey, string mode) {
            // A null mode, an unknown mapping key or an unknown mode name leaves the property
            // unchanged and logs a warning.
            if (mode != null && modeMappings.TryGetValue(mappingKey, out var mapping) && mapping.TryGetValue(mode, out var value)) {
                material.SetInt(shaderProperty, value);
                return;
            }
            Debug.LogWarning($"Mode '{mode}' not found in mapping '{mappingKey}' for shader property '{shaderProperty}'!");
        }
        
        /// <summary>
        /// The reverse of SetMode: it turns a stored integer back into a mode name, or returns
        /// null.
        /// </summary>
        private string GetMode(Material material, string shaderProperty, string mappingKey) {
            if (!modeMappings.TryGetValue(mappingKey, out var mapping)) {
                Debug.LogWarning($"Mapping key '{mappingKey}' not found!");
                return null;
            }

            // For example, a "_ZTesting" value of 8 returns "Always", while 9 matches no entry.
            int propertyValue = material.GetInt(shaderProperty);

            // A linear search over the small table. Since CreateMapping gives each index one name,
            // at most one entry matches.
            foreach (var pair in mapping) {
                if (pair.Value == propertyValue) {
                    return pair.Key;
                }
            }

            Debug.LogWarning($"No matching mode found for value '{propertyValue}' in mapping '{mappingKey}' for shader property '{shaderProperty}'!");
            return null;
        }
        
        // Just in case we need to update the target material with more property value
        // that is not defined in the preset, in this case would be updated.
        private bool ShouldUpdateProperty(Material material, string shaderProperty) {
            // Only a preset pass can be blocked: when _isMaterialInitFromPreset is false every
            // property is written, and when true a property is skipped only if the material marks
            // it with a "_Override" value of exactly 1.
            return !_isMaterialInitFromPreset || !HasOverrideForShaderProperty(material, shaderProperty);
        }
        
        /// <summary>
        /// Only an exact 1 counts, so 0 or 2 leave the property open to preset writes. The
        /// HasProperty check avoids reading a flag the shader does not declare.
        /// </summary>
        private bool HasOverrideForShaderProperty(Material material, string shaderProperty) {
            return material.HasProperty(shaderProperty + "_Override") && material.GetInt(shaderProperty + "_Override") == 1;
        }

        /// <summary>
        /// Written at the start of each ApplyToMaterial call and cleared by the Material
        /// constructor, it lasts for the whole pass and is read by ShouldUpdateProperty.
        /// </summary>
        private bool _isMaterialInitFromPreset;

        public static void SetStickerTexture() {
        }
        
        /// <summary>
        /// Syncs shader keywords with this record's booleans and debug mode. It runs after the
        /// property writes in ApplyToMaterial, and it sets keywords without any override check.
        /// </summary>
        private void ApplyShaderKeywords(Material material) {
            if (material == null) {
                Debug.LogWarning("Material is null, cannot apply shader keywords.");
                return;
            }

            // Clears every debug keyword and enables only the active one, so switching modes
            // leaves no stale keyword behind.
            SetShaderFeature(material, PROP_DEBUG, DEBUG_MODE, DebugMode);
            
            // Toggle shader features
            ToggleShaderKeyword(material, "USE_TEXTURED_RIM", UseTexturedRim);
            // Each flag turns its keyword on when true and off when false.
            ToggleShaderKeyword(material, "USE_TEXTURED_SPECULAR", UseTexturedSpecular);
            ToggleShaderKeyword(material, "USE_TEXTURED_SHADOW", UseTexturedShadow);
            ToggleShaderKeyword(material, "USE_ADDITIONAL_STICKERS", UseAdditionalStickers);

            if (!material.name.Contains("bk")) return;
            
            // Forces UseLive2D to true on this instance for "bk" materials, whatever value it held
            // before, and enables the keyword.
            UseLive2D = true;
            ToggleShaderKeyword(material, "USE_LIVE_2D", UseLive2D);
        }
        
        private void ToggleShaderKeyword(Material material, string keyword, bool isEnabled) {
            if (isEnabled) {
                material.EnableKeyword(keyword);
            } else {
                material.DisableKeyword(keyword);
            }
        }
        
        /// <summary>
        /// Handles a mutually exclusive keyword set. It disables all "&lt;prefix&gt;_&lt;MODE&gt;"
        /// keywords, then enables the one matching activeMode.
        /// </summary>
        private void SetShaderFeature(Material material, string keywordPrefix, string[] possibleModes, string activeMode) {
            foreach (var mode in possibleModes) {
                // For example, the prefix "_DEBUG" and the mode "Tex" give "_DEBUG_TEX".
                string keyword = keywordPrefix + "_" + mode.ToUpper();
                material.DisableKeyword(keyword);
            }

            string activeKeyword = keywordPrefix + "_" + activeMode.ToUpper();
            // The name match ignores case, so "rimlight" still enables "_DEBUG_RIMLIGHT". A name
            // missing from the set leaves every keyword in it disabled and logs a warning.
            bool found = Array.Exists(possibleModes, m => m.Equals(activeMode, StringComparison.OrdinalIgnoreCase));
            if (found) {
                material.EnableKeyword(activeKeyword);
            } else {
                Debug.LogWarning($"Shader keyword '{activeKeyword}' not found in '{keywordPrefix}' feature set.");
            }
        }
        
        
        /////////////////////////// QUALITY OF LIFE METHODS ///////////////////////////
        
        private Vector3 Float3ToV3(float[] value) { return new Vector3(value[0], value[1], value[2]); }
        /// <summary>
        /// These helpers convert between Unity structs and the plain arrays that the JSON stores.
        /// Each call returns a new array or struct, and readers expect at least three or four
        /// entries.
        /// </summary>
        private Color Float4ToColor(float[] value) { return new Color(value[0], value[1], value[2], value[3]); }
        private float[] Vector3ToFloat3(Vector3 v3) { return new [] { v3.x, v3.y, v3.z }; }
        private float[] ColorToFloat4(Color rgba) { return new [] { rgba.r, rgba.g, rgba.b, rgba.a }; }
    }
    
}
