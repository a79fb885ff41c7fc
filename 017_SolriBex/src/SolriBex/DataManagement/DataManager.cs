using System;
using SolriBex.DataManagement.Data.Model;
using SolriBex.DataManagement.Enum;
using UnityEngine;

namespace SolriBex.DataManagement
{
    /// <summary>
    /// Loads the game data (asset rows and pre-orders per collection, users, the collections'
    /// sheet URLs) from the JSON files of one Resources data folder into GameData.
    /// </summary>
    public class DataManager
    {
        const string RESOURCES_DIRECTORY = "Resources/";

        public GameDataModel GameData { get; private set; }

        /// <summary>
        /// resourcesDataPath is the data folder as a project path, e.g.
        /// "Assets/_SolriBex/Resources/data/"; the files are read through Resources, one per
        /// DataType, and a missing file leaves that part empty.
        /// </summary>
        public void LoadData(string resourcesDataPath, Action onComplete)
        {
            GameData = new GameDataModel(resourcesDataPath);

            string folder = resourcesDataPath;
            int resourcesIndex = folder.IndexOf(RESOURCES_DIRECTORY, StringComparison.Ordinal);
            if (resourcesIndex >= 0)
            {
                folder = folder.Substring(resourcesIndex + RESOURCES_DIRECTORY.Length);
            }

            foreach (DataType dataType in System.Enum.GetValues(typeof(DataType)))
            {
                string name = dataType.ToString();
                if (name.StartsWith(GameDataModel.ASSET_DATA_PREFIX))
                {
                    if (System.Enum.TryParse(name.Substring(GameDataModel.ASSET_DATA_PREFIX.Length), out NFTGroup collection))
                    {
                        GameData.SetAssetData(collection, LoadText(folder + name));
                    }
                }
                else if (name.StartsWith(GameDataModel.PRE_ORDER_PREFIX))
                {
                    if (System.Enum.TryParse(name.Substring(GameDataModel.PRE_ORDER_PREFIX.Length), out NFTGroup collection))
                    {
                        GameData.SetPreOrderData(collection, LoadText(folder + name));
                    }
                }
                else if (dataType == DataType.user_data)
                {
                    GameData.SetUserData(LoadText(folder + name));
                }
            }

            GameData.SetCollectionUrlData(LoadText(folder + GameDataModel.COLLECTION_URL_DATA));

            onComplete?.Invoke();
        }

        static string LoadText(string path)
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(path);
            if (!jsonFile)
            {
                Debug.LogWarning("DataManager: no data at Resources path " + path);
                return null;
            }
            return jsonFile.text;
        }
    }
}
