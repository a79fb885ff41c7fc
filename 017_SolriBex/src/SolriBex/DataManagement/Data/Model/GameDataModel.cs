using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolriBex.DataManagement.Enum;
using UnityEngine;
using VelreLin.Utility.GoogleSheet;

namespace SolriBex.DataManagement.Data.Model
{
    /// <summary>
    /// The game data that DataManager loads: per collection its asset rows and pre-orders, the
    /// users, and the published Google-Sheet URLs of each collection. The JSON files are named
    /// after DataType (asset_data_AZ, pre_order_AZ, user_data ...) and live in one data folder
    /// under the project's Resources.
    /// </summary>
    public class GameDataModel
    {
        public const string ASSET_DATA_PREFIX = "asset_data_";
        public const string PRE_ORDER_PREFIX = "pre_order_";
        public const string COLLECTION_URL_DATA = "collection_url_data";
        public const string DATA_FILE_EXTENSION = ".json";

        readonly string projectDirectory;
        readonly Dictionary<NFTGroup, AssetData[]> assetDatas = new Dictionary<NFTGroup, AssetData[]>();
        readonly Dictionary<NFTGroup, PreOrderDatas> preOrderDatas = new Dictionary<NFTGroup, PreOrderDatas>();
        readonly Dictionary<NFTGroup, CollectionUrlData> collectionUrls = new Dictionary<NFTGroup, CollectionUrlData>();

        public UserData[] UserDatas { get; set; }
        public Dictionary<string, UserData> Users { get; set; }

        /// <summary>
        /// projectDirectory is the data folder as a project path ("Assets/.../Resources/data/"),
        /// where the Save methods write.
        /// </summary>
        public GameDataModel(string projectDirectory)
        {
            this.projectDirectory = projectDirectory;
        }

        #region LOAD

        public void SetAssetData(NFTGroup collection, string json)
        {
            AssetDatas datas = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<AssetDatas>(json);
            assetDatas[collection] = datas?.Datas?.ToArray() ?? new AssetData[0];
        }

        public void SetPreOrderData(NFTGroup collection, string json)
        {
            PreOrderDatas datas = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<PreOrderDatas>(json);
            preOrderDatas[collection] = datas ?? new PreOrderDatas();
        }

        public void SetUserData(string json)
        {
            SolriBex.DataManagement.Data.UserDatas datas = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<SolriBex.DataManagement.Data.UserDatas>(json);
            UserDatas = datas?.Datas?.Where(a => a.Available).ToArray() ?? new UserData[0];
            Users = UserDataToDico(UserDatas);
        }

        /// <summary>
        /// json holds the collections' URL rows under "data", one CollectionUrlData each.
        /// </summary>
        public void SetCollectionUrlData(string json)
        {
            JObject root = string.IsNullOrEmpty(json) ? null : JObject.Parse(json);
            List<CollectionUrlData> datas = root?["data"]?.ToObject<List<CollectionUrlData>>();
            if (datas == null)
            {
                return;
            }
            foreach (CollectionUrlData data in datas)
            {
                collectionUrls[data.Collection] = data;
            }
        }

        #endregion

        #region ASSET DATA

        public AssetData[] GetAssetDatas(NFTGroup collection)
        {
            return assetDatas.TryGetValue(collection, out AssetData[] datas) ? datas : new AssetData[0];
        }

        /// <summary>
        /// key is the collection's name in any case, e.g. "az" or "AZ".
        /// </summary>
        public AssetData[] GetAssetDatas(string key)
        {
            if (System.Enum.TryParse(key, true, out NFTGroup collection))
            {
                return GetAssetDatas(collection);
            }
            Debug.LogWarning("GameDataModel.GetAssetDatas(" + key + "): unknown collection.");
            return new AssetData[0];
        }

        public string GetAssetDataURL(NFTGroup collection)
        {
            return collectionUrls.TryGetValue(collection, out CollectionUrlData data) ? data.PublishedAssetData : null;
        }

        public void SaveAssetDataToUnityResources(NFTGroup collection, string json)
        {
            SaveToUnityResources(ASSET_DATA_PREFIX + collection, json);
            SetAssetData(collection, json);
        }

        #endregion

        #region PRE ORDER DATA

        public PreOrderData[] GetPreOrderDatas(NFTGroup collection)
        {
            if (preOrderDatas.TryGetValue(collection, out PreOrderDatas datas) && datas.Datas != null)
            {
                return datas.Datas.ToArray();
            }
            return new PreOrderData[0];
        }

        /// <summary>
        /// The sheet's last update, or PreOrderData's unknown date when there is none.
        /// </summary>
        public DateTime GetPreOrderLastUpdate(NFTGroup collection)
        {
            if (preOrderDatas.TryGetValue(collection, out PreOrderDatas datas))
            {
                return PreOrderData.ParseDate(datas.LastUpdate);
            }
            return PreOrderData.UnknownDate();
        }

        public string GetPreOrderDataURL(NFTGroup collection)
        {
            return collectionUrls.TryGetValue(collection, out CollectionUrlData data) ? data.PublishedPreOrderData : null;
        }

        /// <summary>
        /// Replaces the pre-orders held in memory; nothing is written.
        /// </summary>
        public void UpdatePreOrderData(NFTGroup collection, string json)
        {
            SetPreOrderData(collection, json);
        }

        public void SavePreOrderDataToUnityResources(NFTGroup collection, string json)
        {
            SaveToUnityResources(PRE_ORDER_PREFIX + collection, json);
            SetPreOrderData(collection, json);
        }

        /// <summary>
        /// The published pre-order sheet: its first line holds "last_update" and the date, the
        /// second the column headers, then one line per NFT. Gives the PreOrderDatas JSON.
        /// </summary>
        public static string PreOrderCsvToJson(string csv)
        {
            string[] lines = csv.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            string[] firstLine = lines[0].Split(',');
            string lastUpdate = firstLine.Length > 1 ? firstLine[1].Trim().Trim('"') : "";

            JArray jArray = new CSVParser().ParseCSV(lines.Skip(1));
            JObject jsonObject = new JObject();
            jsonObject.Add("last_update", lastUpdate);
            jsonObject.Add("data", jArray);
            return JsonConvert.SerializeObject(jsonObject, Formatting.Indented);
        }

        #endregion

        #region USER DATA

        /// <summary>
        /// Users by user name; a repeated name keeps its first row.
        /// </summary>
        public Dictionary<string, UserData> UserDataToDico(UserData[] datas)
        {
            Dictionary<string, UserData> dico = new Dictionary<string, UserData>();
            if (datas == null)
            {
                return dico;
            }
            foreach (UserData data in datas)
            {
                if (!string.IsNullOrEmpty(data.UserName) && !dico.ContainsKey(data.UserName))
                {
                    dico.Add(data.UserName, data);
                }
            }
            return dico;
        }

        #endregion

        /// <summary>
        /// Writes fileName.json into the data folder of the project (Application.dataPath stands
        /// for the leading "Assets"), creating the folder when needed.
        /// </summary>
        void SaveToUnityResources(string fileName, string json)
        {
            string directory = projectDirectory;
            if (directory.StartsWith("Assets"))
            {
                directory = Application.dataPath + directory.Substring("Assets".Length);
            }
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            string filepath = Path.Combine(directory, fileName + DATA_FILE_EXTENSION);
            File.WriteAllText(filepath, json);
            Debug.Log("GameDataModel saved: " + filepath + ";");
        }
    }
}
