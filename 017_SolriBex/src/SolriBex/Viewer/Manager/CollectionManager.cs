/*
 * Loads and saves one CollectionData per collection as JSON. Loading reads a TextAsset from
 * Resources and deserializes it with Newtonsoft.Json. Saving serializes with indentation and
 * writes the file into the project's Resources folder, so a later load finds it under the same
 * relative path. The last loaded or saved object is cached in the serialized data field, which
 * Data exposes.
 */
using UnityEngine;
using RootMotion.FinalIK;
using SolriBex.DataManagement.Enum;
using SolriBex.DataManagement.Data;
using Newtonsoft.Json;

namespace SolriBex.Viewer.Manager
{
    public class CollectionManager : MonoBehaviour
    {

        #region Constants

        const string PROJECT_DIRECTORY = "/_SolriBex/";
        const string RESOURCES_DIRECTORY = "Resources/";

        /// <summary>
        /// Load and save both use this path. Resources.Load reads it relative to any Resources
        /// folder, while saving places it under Assets/_SolriBex/Resources.
        /// </summary>
        const string DATA_RESOURCES_DIRECTORY = "data/collection/";

        const string DATA_FILE_EXTENSION = ".json";
        const string DATA_FILE_PREFIX = "collection_data_";

        #endregion

        #region Serialized variables

        [Header("==== DEBUG ONLY ====")]
        [SerializeField] CollectionData data;

        #endregion

        #region Public variables
        public CollectionData Data => data;

        #endregion

        public void Init()
        {
        }

        /// <summary>
        /// The cache keeps the deserialized object, and the caller gets the result of Copy instead.
        /// When loading fails, the cache is also set to null.
        /// </summary>
        public CollectionData LoadData(NFTGroup collection)
        {
            data = LoadResourcesData(collection);
            if (data != null)
            {
                return data.Copy();
            }

            return null;
        }

        public void SaveData(CollectionData data)
        {
            SaveResourcesData(data);
            // The cache holds the caller's own object rather than a copy, unlike LoadData, so
            // later edits by the caller show through Data.
            this.data = data;
        }

        public void SelectPresetInProject()
        {
        }

        CollectionData LoadResourcesData(NFTGroup collection)
        {
            // Resources.Load paths carry no extension, so this resolves to
            // data/collection/collection_data_ followed by the enum name, while the saved file
            // ends in .json.
            string path = DATA_RESOURCES_DIRECTORY + DataFileName(collection);

            TextAsset jsonFile = Resources.Load<TextAsset>(path);

            if (!jsonFile)
            {
                Debug.LogError("No Collection Data found at path: " + path); return null;
            }

            if (jsonFile.text == null)
            {
                Debug.LogError("Data Setting is null: " + path);
                return null;
            }

            Debug.Log("CollectionData loaded: \n" + jsonFile.text);
            return JsonConvert.DeserializeObject<CollectionData>(jsonFile.text);
        }

        /// <summary>
        /// Writes into Assets/_SolriBex/Resources/data/collection/ through the file system. This
        /// only makes sense where dataPath is the project folder, and Resources.Load may keep
        /// returning the old asset until it is reimported.
        /// </summary>
        void SaveResourcesData(CollectionData data)
        {
            string directory = Application.dataPath + "/" + System.IO.Path.Combine(PROJECT_DIRECTORY, RESOURCES_DIRECTORY, DATA_RESOURCES_DIRECTORY);
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
                Debug.LogWarning("New directory created: " + directory);
            }

            string filepath = System.IO.Path.Combine(directory, DataFileName(data.Collection) + DATA_FILE_EXTENSION);
            string json = JsonConvert.SerializeObject(data, Formatting.Indented);
            System.IO.File.WriteAllText(filepath, json);

            Debug.Log("CollectionData saved: " + filepath + ";");
        }

        string DataFileName(NFTGroup collection)
        {
            return DATA_FILE_PREFIX + collection.ToString();
        }
    }
}
