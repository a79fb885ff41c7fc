/*
 * Holds one asset record that Json.NET reads and writes. Several enum-valued columns are kept as
 * raw strings, and matching properties parse them on every read, so a value the enum does not know
 * is still written back unchanged unless a setter replaces it. The same record can be flattened
 * into a comma-separated row laid out like GoogleSheetHeader, or into the two-column pre-order
 * CSV. Static and instance helpers build the addressable key, the scene file name and the drive
 * path from the nft group, trait type, trait value and gender.
 */
using System;
using SolriBex.DataManagement.Enum;
using Newtonsoft.Json;
using UnityEngine;

namespace SolriBex.DataManagement.Data
{
    [Serializable]
    public class AssetData
    {
        /// <summary>
        /// Json.NET calls the parameterless constructor and then fills only the keys that are
        /// present, so a record with no "available" key stays available.
        /// </summary>
        [JsonProperty("available")]
        public bool Available = true;
        [JsonProperty("id")]
        public string Id;
        [JsonProperty("trait_type")]
        public string traitType;
        [JsonProperty("trait_value")]
        public string TraitValue;
        /// <summary>
        /// Private, but still read and written under "gender" because of the JsonProperty
        /// attribute; the Gender property is the typed view of it.
        /// </summary>
        [JsonProperty("gender")]
        private string gender;

        [JsonProperty("is_body")]
        public bool IsBody;
        [JsonProperty("is_sticker")]
        public bool IsSticker;

        [JsonProperty("anchor_type")]
        public string anchorType;
        [JsonProperty("super_override")]
        public string superOverride;

        [JsonProperty("addressable_grp")]
        public string AddressableGrp;
        [JsonProperty("maya_scene_name")]
        public string OriginalFileName;
        [JsonProperty("original_name")]
        public string OriginalName;

        [JsonProperty("pre_order")]
        public string PreOrder;

        [JsonProperty("sub_asset_tattoo")]
        public string SubAssetTattoo;

        [JsonProperty("self_value_override")]
        public string SelfValueOverride;

        [JsonProperty("sub_asset_pants")] //Self override
        public string SubAssetPants;
        [JsonProperty("sub_asset_shoes")] //Self override
        public string SubAssetShoes;
        [JsonProperty("sub_asset_innerdress")] //Self override
        public string SubAssetInnerDress;


        [JsonProperty("h_drive")]
        public string HDrive;
        [JsonProperty("issue")]
        public string Issue;
        [JsonProperty("comment_from_mivonor")]
        public string CommentMivonor;

        [JsonProperty("last_update")]
        public string LastUpdate = "2024/10/10";
        [JsonProperty("status")]
        private string status;
        [JsonProperty("progress")]
        public string Progress = "to_start";
        [JsonProperty("author_3d")]
        public string Author3D = "TBD";
        [JsonProperty("author_vfx")]
        public string AuthorVFX = "TBD";

        [JsonProperty("nft_url")]
        public string NFTUrl;
        [JsonProperty("notion_url")]
        public string NotionUrl;

        [JsonProperty("nft_collection")]
        public NFTGroup NftCollection;

        /// <summary>
        /// Has no JsonProperty, so as a public field it is written under its own name,
        /// "AddressableExists".
        /// </summary>
        public bool AddressableExists;





        public AssetData()
        {
        }

        /// <summary>
        /// asset goes to AddressableGrp. When traitType parses, the TraitType setter stores the
        /// enum's ToString(), so a numeric string becomes the member name.
        /// </summary>
        public AssetData(string id, string traitType, string traitValue, string gender, string asset, string originalName)
        {
            Id = id;
            try
            {
                TraitType = (TraitType) System.Enum.Parse(typeof(TraitType), traitType);

            }
            catch
            {
                Debug.LogError("AssetType '" + traitType + "' doesn't exist.");
                // The raw text is kept on a failed parse, so the record still carries the value it
                // was given, while TraitType will read back as 0.
                this.traitType = traitType;
            }
            TraitValue = traitValue;
            AddressableGrp = asset;
            OriginalName = originalName;
            this.gender = gender;
        }



        /// <summary>
        /// Parsed again on every read. A null, non-numeric or out-of-range Id gives -1 instead of
        /// throwing.
        /// </summary>
        [JsonIgnore]
        public int NftId
        {
            get
            {
                try
                {
                    return Int32.Parse(Id);

                }
                catch
                {
                    return -1;
                }
            }
        }


        /// <summary>
        /// This getter and the AnchorType, SuperOverride and Gender getters return 0 on any parse
        /// failure, including a null string. That is the enum member with value 0, or plain 0 if no
        /// member has it. Parsing is case-sensitive, so "hat" does not match a member named "Hat".
        /// </summary>
        [JsonIgnore]
        public TraitType TraitType
        {
            get
            {
                try
                {
                    return (TraitType)System.Enum.Parse(typeof(TraitType), traitType);
                }
                catch
                {
                    return 0;
                }
            }
            set => traitType = value.ToString();
        }


        [JsonIgnore]
        public AssetGender Gender
        {
            get
            {
                try
                {
                    return (AssetGender)System.Enum.Parse(typeof(AssetGender), gender);
                }
                catch
                {
                    return 0;
                }
            }
            set => gender = value.ToString();
        }


        [JsonIgnore]
        public AnchorType AnchorType
        {
            get
            {
                try
                {
                    return (AnchorType)System.Enum.Parse(typeof(AnchorType), anchorType);
                }
                catch
                {
                    return 0;
                }
            }
            set => anchorType = value.ToString();
        }


        [JsonIgnore]
        public SuperOverride SuperOverride
        {
            get
            {
                try
                {
                    return (SuperOverride)System.Enum.Parse(typeof(SuperOverride), superOverride);
                }
                catch
                {
                    return 0;
                }
            }
            set => superOverride = value.ToString();
        }


        /// <summary>
        /// Unlike the other enum views, a failed parse here is logged. Every GoogleSheetFormated
        /// call on a record with a bad or missing status logs once.
        /// </summary>
        [JsonIgnore]
        public TicketStatus Status
        {
            get
            {
                try
                {
                    return (TicketStatus)System.Enum.Parse(typeof(TicketStatus), status);
                }
                catch
                {
                    Debug.LogError("Cannot parse TicketStatus from : '" + status + "\"");
                    return 0;
                }
            }
            set
            {
                status = value.ToString();
            }
        }



        /// <summary>
        /// Json.NET calls the first hook after it fills the fields and the second before it writes
        /// them.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            DataCheckAndFix();
        }
        [System.Runtime.Serialization.OnSerializing]
        private void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
            DataCheckAndFix();
        }



        private void DataCheckAndFix()
        {

        }





        /// <summary>
        /// The header has 32 columns. The row below fills the first 27, up to author_vfx, and
        /// leaves physics, body_blendshape, effect, rigging and notes blank.
        /// </summary>
        public static string GoogleSheetHeader() => "available,id,trait_type,gender,addressable_grp,maya_scene_name,original_name,is_body,is_sticker,anchor_type,super_override,pre_order,pre-order,nft,nft_url,notion_url,h_drive,sub_asset_tattoo,sub_asset_pants,sub_asset_shoes,sub_asset_innerdress,comment_from_mivonor,last_update,status,progress,author_3d,author_vfx,physics,body_blendshape,effect,rigging,notes";
        public string GoogleSheetFormated()
        {
            // Values are written unquoted in header order. Enum columns use the parsed properties,
            // so an unparsable stored value appears as its zero value, not as the raw text.
            return
                "" + Available  //available
                + $",'{Id}"                              //ID
                + "," + TraitType                         //trait_type
                + "," + Gender                            //gender
                + "," + AddressableGrp                    //addressable_grp
                + "," + OriginalFileName                  //maya_scene_name
                + "," + OriginalName                      //original_name
                + "," + IsBody                            //is_body
                + "," + IsSticker                         //is_sticker
                + "," + AnchorType                        //anchor_type
                + "," + SuperOverride                     //super_override
                + "," + PreOrder                          //pre_order
                + ","                                     //empty
                + ","                                     //empty
                + "," + NFTUrl                            //nft_url
                + "," + NotionUrl                         //Notion_url
                + "," + HDrive                            //h_drive
                + "," + SubAssetTattoo                    //sub_asset_tattoo
                + "," + SubAssetPants                     //sub_asset_pants
                + "," + SubAssetShoes                     //sub_asset_shoes
                + "," + SubAssetInnerDress                //sub_asset_innerdress
                + "," + CommentMivonor                    //comment_from_mivonor
                + "," + LastUpdate                        //last_update
                + "," + Status                            //status
                + "," + Progress                          //progress
                + "," + Author3D                       //author_3d
                + "," + AuthorVFX;                        //author_vfx
        }








        /// <summary>
        /// Pairs with PreOrderDataCSV: addressable group, then notion url.
        /// </summary>
        public static string PreOrderDataCSVHeader() => "addressable_grp,notion_url";
        public string PreOrderDataCSV()
        {
            return "" + AddressableGrp
                + "," + NotionUrl
                ;
        }

        /// <summary>
        /// Builds a lowercase key as group/trait/value, plus "_gender" when gender is non-empty.
        /// Example: ("GrpA", "Hat", "Red Cap", "male") gives "grpa/hat/red_cap_male". nftGrp,
        /// traitType and traitValue must not be null.
        /// </summary>
        public static string AddressableName(string nftGrp, string traitType, string traitValue, string gender = null) => nftGrp.ToLower() + "/" + traitType.ToLower() + "/" + OriginalNameToAddressable(traitValue).ToLower() + (!string.IsNullOrEmpty(gender) ? "_" + gender : "").ToLower();

        public void SetMayaSceneName(NFTGroup nft)
        {
            // Only the first three parts are lowercased, and spaces are not replaced. Example:
            // value "Red Cap" with trait type Hat gives "<group>_hat_red cap". The gender suffix
            // is added after lowercasing, so it keeps the enum member's case.
            OriginalFileName = (nft.ToString() + "_" + TraitType.ToString() + "_" + TraitValue).ToLower();
            // AssetGender.none means no gender, and then no suffix is added.
            if (Gender != AssetGender.none) OriginalFileName += "_" + Gender.ToString();
        }


        public void SetPathToHDrive(NFTGroup nft)
        {
            // Joins the parts with backslashes and ends with a trailing backslash. TraitValue is
            // used as is, with no lowercasing or character replacement.
            HDrive = "H:\\Nft_Collection\\" + nft.ToString() + "\\02_asset\\" + TraitType.ToString() + "\\" + TraitValue + "\\";
        }




        /// <summary>
        /// Returns null or empty input unchanged.
        /// </summary>
        public static string OriginalNameToAddressable(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            // Each of the five characters becomes one underscore, and the result is then
            // lowercased. Example: "Rock & Roll" becomes "Rock_&_Roll", then "Rock___Roll", then
            // "rock___roll".
            if (value.Contains(" ")) value = value.Replace(" ", "_");
            if (value.Contains("&")) value = value.Replace("&", "_");
            if (value.Contains("-")) value = value.Replace("-", "_");
            if (value.Contains("'")) value = value.Replace("'", "_");
            if (value.Contains("?")) value = value.Replace("?", "_");
            return value.ToLower();
        }
    }
}
