/*
 * Data records mapped to JSON with Newtonsoft: per-collection source links, emotion entries, token
 * metadata with trait attributes, pre-order rows and recording batches. Several classes turn raw
 * text into typed values on read, such as enum names, integers and dates. On failure they log and
 * fall back to a default instead of throwing. PreOrderData builds its trait lookup only when it is
 * deserialized, and asset matching reads that lookup. Static helpers write comma-separated header
 * and data rows for spreadsheet export, and each header's column order must stay in step with its
 * row builder.
 */
using System;
using System.Collections.Generic;
using SolriBex.DataManagement.Enum;
using Newtonsoft.Json;
using UnityEngine;
namespace SolriBex.DataManagement.Data
{
    /// <summary>
    /// Class to store any data related to a NFT Collection
    /// </summary>
    [Serializable]
    public class CollectionUrlData
    {
        /// <summary>
        /// Raw enum name from the JSON; use Collection for the typed value.
        /// </summary>
        [JsonProperty("collection")]
        string collection;

        [JsonProperty("googlesheet_source")]
        public string AssetDataGoogleSheetSource;

        [JsonProperty("animation_production_sheet_source")]
        public string AnimatonProductionGoogleSheetSource;

        [JsonProperty("published_asset_datas")]
        public string PublishedAssetData;

        [JsonProperty("published_preorder_datas")]
        public string PublishedPreOrderData;

        [JsonProperty("published_emotion_datas")]
        public string PublishedEmotionData;

        public CollectionUrlData()
        {
        }

        [JsonIgnore]
        public NFTGroup Collection
        {
            get
            {
                try { 
                    // Same fallback as CollectionData.Collection: a null or unknown name is logged
                    // and yields the enum's zero value.
                    return (NFTGroup)System.Enum.Parse(typeof(NFTGroup), collection);
                }
                catch
                {
                    Debug.LogError("Can't parse NFTGroup from '" + collection + "'");
                    return (NFTGroup)0;
                }
            }
            set
            {
                collection = value.ToString();
            }
        }
    }
    /// <summary>
    /// One emotion entry. Every field maps to a JSON key, and Available stays true when its key is
    /// missing.
    /// </summary>
    [Serializable]
    public class EmotionData
    {
        [JsonProperty("priority")]
        public byte Priority;

        [JsonProperty("available")]
        public bool Available = true;

        [JsonProperty("primary_type")]
        public EmotionPrimaryType PrimaryType;

        [JsonProperty("intensity")]
        public EmotionIntensity Intensity;

        [JsonProperty("act")]
        public EmotionAct Act;

        [JsonProperty("emotion_name")]
        public EmotionName EmotionName;

        [JsonProperty("emotion_rate")]
        public float EmotionRate;

        [JsonProperty("clip_mixable")]
        public bool ClipMixable;

        [JsonProperty("clip_count")]
        public byte ClipCount;

        [JsonProperty("description")]
        public string Description;


        /// <summary>
        /// Both serializer hooks route through DataCheckAndFix, so checks run on both read and
        /// write.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            DataCheckAndFix();
        }
        [System.Runtime.Serialization.OnSerializing]
        void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
            DataCheckAndFix();
        }
        void DataCheckAndFix()
        {
        }


        /// <summary>
        /// Column order must match GoogleSheetFormated exactly. Act and ClipMixable are not
        /// exported.
        /// </summary>
        public static string GoogleSheetHeader()
        {
            return "available,priority,primary_type,intensity,emotion_name,emotion_rate,clip_count,description";
        }

        public string GoogleSheetFormated()
        {
            // Example: Available true and Priority 3 give a row starting with True,'3 followed by
            // the remaining columns. Description is appended as is and ends the row.
            return "" +
                Available.ToString() + "," +
                "'" + Priority.ToString() + "," +   // ' force column to use a string instead of a number.
                PrimaryType.ToString() + "," + 
                Intensity.ToString() + "," + 
                EmotionName.ToString() + "," + 
                EmotionRate.ToString() + "," + 
                ClipCount.ToString() + "," + 
                Description;
        }
    }
    /// <summary>
    /// Wrapper for an emotion JSON document whose entries sit under the data key.
    /// </summary>
    [Serializable]
    public class EmotionDatas
    {
        [JsonProperty("data")]
        public List<EmotionData> Datas;
    }

    /// <summary>
    /// NFT Meta Data that is generally stored on a Json file associated with an NFT by the NFT Contract.
    /// </summary>
    [Serializable]
    public class OpenSeaData
    {
        [JsonProperty("token_id")]
        public int TokenId;
        [JsonProperty("image")]
        public string Image;
        [JsonProperty("attributes")]
        public List<OpenSeaAttribute> Attributes;

        public string ImageURL()
        {
            if (Image.Contains("ipfs") && !Image.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                return "https://ipfs.io/" + Image.Replace("ipfs://", "ipfs/");
            }

            return Image;
        }

        /// <summary>
        /// Failures are logged together with the full JSON and null is returned, so callers must
        /// check for null.
        /// </summary>
        public static OpenSeaData Deserialize(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<OpenSeaData>(json);
            }catch
            {
                Debug.LogError(
$@"OpenSeaData.Deserialize(): cannot Deserialize Object. See Json below:
====== START ======

{json}
====== END ======");
            }

            return null;
        }

        public string Serialize(Newtonsoft.Json.Formatting format)
        {
            return JsonConvert.SerializeObject(this, format);
        }

        /// <summary>
        /// Compares the enum's name exactly, case and underscores included, with each attribute's
        /// TraitType. The first match wins, and null is returned if none match.
        /// </summary>
        public string GetTraitValue(TraitType traitType)
        {
            foreach (OpenSeaAttribute attribute in Attributes)
                if (attribute.TraitType == traitType.ToString())
                    return attribute.Value;

            return null;
        }
         /// <summary>
         /// Exact, case-sensitive match on the type text. The first match wins, and null is
         /// returned when none match.
         /// </summary>
         public string GetTraitValue(string type)
        {
            foreach (OpenSeaAttribute attribute in Attributes)
                if (attribute.TraitType == type)
                    return attribute.Value;

            return null;
        }

        /// <summary>
        /// Underscores become spaces and matching ignores case, so face_expression updates an
        /// existing Face Expression entry. A null value is stored as an empty string. A new
        /// attribute, named with the converted type, is appended only if no existing one matched.
        /// </summary>
        public void EditAttributes(string type, string value){
            type = type.Replace("_", " ");
            value = string.IsNullOrEmpty(value)?"": value;
            
            // Attributes is null after deserializing JSON that has no attributes key, so the list
            // is created before the search.
            if(Attributes == null)
                Attributes = new List<OpenSeaAttribute>();

            foreach (OpenSeaAttribute attribute in Attributes)
                if (attribute.TraitType.ToLower() == type.ToLower())
                {
                    attribute.Value = value;
                    return;
                }

            Attributes.Add(new OpenSeaAttribute(){ TraitType = type, Value = value});
        }

        /// <summary>
        /// Exact, case-sensitive match, and only the first matching attribute is removed.
        /// </summary>
        public void RemoveTrait(string type)
        {
            foreach (OpenSeaAttribute attribute in Attributes)
                if (attribute.TraitType == type)
                {
                    Attributes.Remove(attribute);
                    // Returning right after Remove stops the foreach before it advances over the
                    // changed list, which would throw.
                    return;
                }
        }
    }
    [Serializable]
    public class OpenSeaAttribute
    {
        [JsonProperty("trait_type")]
        public string TraitType;
        [JsonProperty("value")]
        public string Value;

        /// <summary>
        /// Reads and writes a whole OpenSeaData, not a single attribute. JSON errors are not caught
        /// here and reach the caller.
        /// </summary>
        public static OpenSeaData Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<OpenSeaData>(json);
        }

        public static string Serialize(OpenSeaData data, Newtonsoft.Json.Formatting format)
        {
            return JsonConvert.SerializeObject(data, format);
        }
    }

    /// <summary>
    /// One pre-order row whose JSON keys are spreadsheet column titles, including spaces and a #
    /// sign. Trait cells are held in private fields and exposed through read-only properties.
    /// </summary>
    [Serializable]
    public class PreOrderData
    {
        public const string NO_GENDER = "none";
        public const string NO_SKINCOLOR = "TBD";
        
        // === PRE ORDER DATA === //

        [JsonProperty("nft #")]
        string nftID;
        [JsonIgnore]
        public int NftID
        {
            get
            {
                try { 
                    // Any text int.Parse rejects, null and empty included, yields -1.
                    return int.Parse(nftID);
                }
                catch
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Fallback date that UnknownDate returns when a schedule cannot be read. Compare against
        /// UnknownDate() to detect it.
        /// </summary>
        public const string UNKNOWN_DATE = "07/12/1982";


        [JsonProperty("Schedule")]
        string releaseDate;   //  ScheduleDate != CreatonDate

        /// <summary>
        /// Tries day-first dd/MM/yyyy, then year-first yyyy/MM/dd, both with the invariant culture.
        /// Null or any other shape ends at UnknownDate rather than throwing.
        /// </summary>
        public static System.DateTime ParseDate(string dateString)
        {
            try{
                return DateTime.ParseExact(dateString, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            }catch{
                try {
                    return DateTime.ParseExact(dateString, "yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
                } catch {
                    return UnknownDate();
                }
            }
        }
        public static System.DateTime UnknownDate()
        {
            return System.DateTime.ParseExact(UNKNOWN_DATE, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
        }
        public static string StringFromDate(System.DateTime date)
        {
            // The format puts spaces around each separator. string.Format uses the current
            // culture, so the separator character can differ between machines.
            return string.Format("{0:yyyy / MM / dd}", date);
        }

        [JsonIgnore]
        public System.DateTime ReleaseDate
        {
            get
            {
                try {
                    // ParseDate already falls back to UnknownDate, so an empty or malformed
                    // Schedule cell shows up as that value.
                    return ParseDate(releaseDate);
                }catch{
                Debug.LogError("PreOrderData.ReleaseData: Data.ParseExact("+releaseDate+"): Cannot Parse value.");
                return UnknownDate();
                }
            }
        }

        [JsonProperty("status")]
        public string StatusStr;
        [JsonIgnore]
        public AssetStatus Status{
            get{
                // Spaces become underscores, so sheet text such as On Production is parsed as the
                // name On_Production. StatusStr must be set, because Replace runs outside the try.
                // Parsing is case-sensitive, and a failed parse logs and leaves the zero value.
                string parsableStatus = StatusStr.Replace(' ', '_');
                AssetStatus status = (AssetStatus) 0;
                try
                {
                    status = (AssetStatus)System.Enum.Parse(typeof(AssetStatus), parsableStatus);
                }
                catch
                {
                    Debug.LogError("Can't Parse (AssetStatus): "+StatusStr+";");
                }
                return status;
            }
        }

        [JsonProperty("Notes from Studio")]
        public string NoteFromStudio;

        [JsonProperty("Notes from QA")]
        public string NotesFromQA;

        // === TRAITS ==== //

        [JsonProperty("Accessory")]
        string accessory;
        [JsonIgnore]
        public string Accessory
        {
            get
            {
                return accessory;
            }
        }

        [JsonProperty("Background")]
        string background;
        [JsonIgnore]
        public string Background
        {
            get
            {
                return background;
            }
        }

        [JsonProperty("Gender")]
        string gender;
        [JsonIgnore]
        public string Gender
        {
            get
            {
                return gender;
            }
        }


        [JsonProperty("Body")]
        string body;
        [JsonIgnore]
        public string Body
        {
            get
            {
                return body;
            }
        }
        
        [JsonProperty("Clothes")]
        string clothes;
        [JsonIgnore]
        public string Clothes
        {
            get
            {
                return clothes;
            }
        }

        [JsonProperty("Clothing")]
        string clothing;
        [JsonIgnore]
        public string Clothing
        {
            get
            {
                return clothing;
            }
        }
        
        [JsonProperty("Eyes")]
        string eyes;
        [JsonIgnore]
        public string Eyes
        {
            get
            {
                return eyes;
            }
        }
        
        [JsonProperty("Face")]
        string face;
        [JsonIgnore]
        public string Face
        {
            get
            {
                return face;
            }
        }
        
        [JsonProperty("Face Accessories")]
        string faceAccessories;
        [JsonIgnore]
        public string FaceAccessories
        {
            get
            {
                return faceAccessories;
            }
        }
        
        [JsonProperty("Face Expression")]
        string faceExpression;
        [JsonIgnore]
        public string FaceExpression
        {
            get
            {
                return faceExpression;
            }
        }
        
        [JsonProperty("Hair")]
        string hair;
        [JsonIgnore]
        public string Hair
        {
            get
            {
                return hair;
            }
        }
        
        [JsonProperty("Head")]
        string head;
        [JsonIgnore]
        public string Head
        {
            get
            {
                return head;
            }
        }
        
        [JsonProperty("Headgear")]
        string headgear;
        [JsonIgnore]
        public string Headgear
        {
            get
            {
                return headgear;
            }
        }
        
        [JsonProperty("Legendary")]
        string legendary;
        [JsonIgnore]
        public string Legendary
        {
            get
            {
                return legendary;
            }
        }
        
        [JsonProperty("Mouth")]
        string mouth;
        [JsonIgnore]
        public string Mouth
        {
            get
            {
                return mouth;
            }
        }
        
        [JsonProperty("Nose")]
        string nose;
        [JsonIgnore]
        public string Nose
        {
            get
            {
                return nose;
            }
        }
        
        [JsonProperty("Outfit")]
        string outfit;
        [JsonIgnore]
        public string Outfit
        {
            get
            {
                return outfit;
            }
        }
        
        [JsonProperty("Pants")]
        string pants;
        [JsonIgnore]
        public string Pants
        {
            get
            {
                return pants;
            }
        }
        
        [JsonProperty("Shoes")]
        string shoes;
        [JsonIgnore]
        public string Shoes
        {
            get
            {
                return shoes;
            }
        }
        
        [JsonProperty("Skin")]
        string skin;
        [JsonIgnore]
        public string Skin
        {
            get
            {
                return skin;
            }
        }
        
        [JsonProperty("Special")]
        string special;
        [JsonIgnore]
        public string Special
        {
            get
            {
                return special;
            }
        }
        
        [JsonProperty("Type")]
        string type;
        [JsonIgnore]
        public string Type
        {
            get
            {
                return type;
            }
        }
        /// <summary>
        /// Filled only by OnDeserializedMethod, so it stays null on instances created with new. It
        /// holds only non-empty traits.
        /// </summary>
        Dictionary<TraitType, string> traitsByType;

        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            DataCheckAndFix();
            // Built after DataCheckAndFix, so the lookup sees any values that step adjusts.
            traitsByType = DataToDictionary();
        }
        [System.Runtime.Serialization.OnSerializing]
        void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
            DataCheckAndFix();
        }
        void DataCheckAndFix()
        {
        }

        /// <summary>
        /// Each trait field goes under its own TraitType key, so no key repeats and Add cannot fail
        /// on a duplicate. Null or empty cells are skipped, so a missing key means the row has no
        /// value for that trait.
        /// </summary>
        Dictionary<TraitType, string> DataToDictionary()
        {
            Dictionary<TraitType, string> traits = new Dictionary<TraitType, string>();

            if(!string.IsNullOrEmpty(accessory))
                traits.Add(TraitType.Accessory, accessory);

            if(!string.IsNullOrEmpty(background))
                traits.Add(TraitType.Background, background);

            if(!string.IsNullOrEmpty(gender))
                traits.Add(TraitType.Gender, gender);
            
            if(!string.IsNullOrEmpty(body))
                traits.Add(TraitType.Body, body);

            if(!string.IsNullOrEmpty(clothes))
                traits.Add(TraitType.Clothes, clothes);

            if(!string.IsNullOrEmpty(clothing))
                traits.Add(TraitType.Clothing, clothing);
            
            if(!string.IsNullOrEmpty(eyes))
                traits.Add(TraitType.Eyes, eyes);

            if(!string.IsNullOrEmpty(face))
                traits.Add(TraitType.Face, face);

            if(!string.IsNullOrEmpty(faceAccessories))
                traits.Add(TraitType.FaceAccessories, faceAccessories);

            if(!string.IsNullOrEmpty(faceExpression))
                traits.Add(TraitType.Face_Expression, faceExpression);
            
            if(!string.IsNullOrEmpty(hair))
                traits.Add(TraitType.Hair, hair);

            if(!string.IsNullOrEmpty(head))
                traits.Add(TraitType.Head, head);

            if(!string.IsNullOrEmpty(headgear))
                traits.Add(TraitType.Headgear, headgear);
            
            if(!string.IsNullOrEmpty(legendary))
                traits.Add(TraitType.Legendary, legendary);

            if(!string.IsNullOrEmpty(mouth))
                traits.Add(TraitType.Mouth, mouth);

            if(!string.IsNullOrEmpty(nose))
                traits.Add(TraitType.Nose, nose);

            if(!string.IsNullOrEmpty(outfit))
                traits.Add(TraitType.Outfit, outfit);

            if(!string.IsNullOrEmpty(pants))
                traits.Add(TraitType.Pants, pants);

            if(!string.IsNullOrEmpty(shoes))
                traits.Add(TraitType.Shoes, shoes);

            if(!string.IsNullOrEmpty(skin))
                traits.Add(TraitType.Skin, skin);

            if(!string.IsNullOrEmpty(special))
                traits.Add(TraitType.Special, special);

            if(!string.IsNullOrEmpty(type))
                traits.Add(TraitType.Type, type);

            return traits;
        }

        /// <summary>
        /// Needs a deserialized instance. Returns true only when the asset's trait is present and
        /// its value equals OriginalName exactly, case included.
        /// </summary>
        public bool IsAssetMatches(AssetData asset)
        {
            return traitsByType.ContainsKey(asset.TraitType) && traitsByType[asset.TraitType] == asset.OriginalName;
        }

        public static string GoogleSheetHeaderLine0()
        {
            return "last_update, ";
        }

        /// <summary>
        /// Only SolriBexWomen has trait columns. Other collections get just the fixed production
        /// columns and a warning.
        /// </summary>
        public static string GoogleSheetHeaderLine1(NFTGroup collection)
        {
            // Twelve fixed production columns. The trailing comma lets the trait titles follow
            // directly.
            string header = "nft #,X Account,Priority,Delivery Sequence,Pre-Order,Followers,Schedule,status,Notes from Studio,Delivery,Delivery Date,Tordelio Available,"; 
            if(collection == NFTGroup.SolriBexWomen)
            {
                header += "Type,Headgear,Face,Face Expression,Clothing,Legendary,Background,Pants,Shoes";
            }else{
                Debug.LogWarning("PreOrderData.GoogleSheetHeader("+collection.ToString()+") : Unhandled collection.");
            }
            return header;
        }
        /// <summary>
        /// Builds a row aligned with GoogleSheetHeaderLine1. It holds the token ID, six empty
        /// cells, On Production under status, three empty cells, and FALSE under Tordelio
        /// Available.
        /// </summary>
        public static string GoogleSheetNFTLine(NFTGroup collection, OpenSeaData data)
        {
            string line = data.TokenId.ToString()+",,,,,,,On Production,,,,FALSE,";
            if(collection == NFTGroup.SolriBexWomen)
            {
                // Trait values follow the header's order. A missing trait gives null, which
                // concatenates as an empty cell and keeps the columns aligned.
                line += data.GetTraitValue("Type")+",";
                line += data.GetTraitValue("Headgear")+",";
                line += data.GetTraitValue("Face")+",";
                line += data.GetTraitValue("Face Expression")+",";
                line += data.GetTraitValue("Clothing")+",";
                line += data.GetTraitValue("Legendary")+",";
                line += data.GetTraitValue("Background")+",";
                line += data.GetTraitValue("Pants")+",";
                line += data.GetTraitValue("Shoes");
            }else{
                Debug.LogWarning("PreOrderData.GoogleSheetHeader("+collection.ToString()+") : Unhandled collection.");
            }
            return line;
        }

    }

    /// <summary>
    /// Wrapper for a pre-order JSON document: an update stamp plus the rows.
    /// </summary>
    [Serializable]
    public class PreOrderDatas
    {
        [JsonProperty("last_update")]
        public string LastUpdate;

        [JsonProperty("data")]
        public List<PreOrderData> Datas;
    }

    /// <summary>
    /// One recording job: character indices, a clip name and a render preset name. RenderPreset and
    /// Clip hold objects for that preset and clip.
    /// </summary>
    [Serializable]
    public class RecordStudioBatchData
    {
        [JsonProperty("characters_index")]
        public int[] CharactersIdx;
        [JsonProperty("clip_name")]
        public string ClipName;

        [JsonProperty("render_preset")]
        public string RenderPresetName;
        public RecordStudioData RenderPreset;

        public UnityEngine.AnimationClip Clip;


        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
        }
        [System.Runtime.Serialization.OnSerializing]
        void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
        }
        void DataCheckAndFix()
        {
        }

        /// <summary>
        /// Copies the batch; the indices and the render preset get objects of their own.
        /// </summary>
        public RecordStudioBatchData Copy()
        {
            // Clone gives the copy its own int array, while Clip stays shared by reference. A null
            // array or preset stays null through the ?. operators.
            return new RecordStudioBatchData {
                CharactersIdx = (int[])CharactersIdx?.Clone(), ClipName = ClipName, RenderPresetName = RenderPresetName, RenderPreset = RenderPreset?.Copy(), Clip = Clip,
            };
        }

        /// <summary>
        /// On error it logs the message with the JSON and returns null.
        /// </summary>
        public static RecordStudioBatchData Deserialize(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<RecordStudioBatchData>(json);
            }catch(Exception e)
            {
                Debug.LogError(
$@"RecordStudioBatchData.Deserialize(): cannot Deserialize Object. {e.Message}.See Json below:
====== START ======

{json}
====== END ======");
            }

            return null;
        }

        public string Serialize(Newtonsoft.Json.Formatting format)
        {
            return JsonConvert.SerializeObject(this, format);
        }
    }
}
