/*
 * Fetches NFT metadata for a collection and id over HTTP through an injected loader, turns it into
 * TraitsData and hands results to listeners through the public callback fields. The loader, JSON
 * source and prefab source arrive through setters, and the loader must be set before either load
 * method runs. LoadOpenSeaData chains two requests, metadata text and then the picture sprite.
 * LoadTordelioData builds its URL from environment values and sends the traits in the server
 * response on to ReadData. Most callbacks are invoked without a null check, so they need
 * subscribers before loading starts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using VelreLin.Factory;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using SolriBex.EnvironmentManagement;
using Newtonsoft.Json;
using Loyalty;

namespace SolriBex.Viewer.Manager
{
    public class ServerManager : MonoBehaviour
    {        
        public Action<string> OnSetNftJsonUrl;
        public Action<string, float> OnDownloadProgress;
        public Action<string> OnDownloadError;
        public Action<string> OnDownloadComplete;
        public Action<Sprite> OnNftPictureDownloaded;
        public Action<NFTGroup, TraitsData> OnNftDataReceived;

        public Func<NFTGroup, int, String> OnTryGetLocal;

        public Action<string, string> OnErrorPromptUser;

        private WWWLoaderFactory wwwLoader;
        private JsonSource nftJsonSource;
        private PrefabSource prefabSource;

        public void SetWWWLoader(WWWLoaderFactory wwwLoader)
        {
            this.wwwLoader = wwwLoader;
        }
        public void SetNftJsonSource(JsonSource source)
        {
            nftJsonSource = source;
        }
        public JsonSource GetNftJsonSource()
        {
            return nftJsonSource;
        }
        public void SetPrefabSource(PrefabSource source)
        {
            prefabSource = source;
        }
        public PrefabSource GetPrefabsSource()
        {
            return prefabSource;
        }
         /// <summary>
         /// Copies each OpenSea attribute's TraitType and Value into a new NFTAttribute. The id
         /// comes from the caller's nftId, not from the data. No attributes gives an empty list.
         /// </summary>
         private TraitsData OpenSeaDataToTordelioData(OpenSeaData data, int nftId)
        {
            TraitsData tordelioData = new TraitsData
            {
                id = nftId,
                attributes = new List<NFTAttribute>()
            };

            foreach (var attribute in data.Attributes)
            {
                tordelioData.attributes.Add(new NFTAttribute
                {
                    trait_type = attribute.TraitType,
                    value = attribute.Value
                });
            }
            return tordelioData;
        }

        public void LoadOpenSeaData(NFTGroup nftCollection, int nftId)
        {
            string nftURL = BlockchainManager.BlockchainURL(nftCollection, nftId);
            // Listeners get the URL before the empty check, so they also see an empty or null
            // value when the collection is unsupported.
            OnSetNftJsonUrl(nftURL);
            if (string.IsNullOrEmpty(nftURL))
            {
                OnDownloadError("Unsupported collection : " + nftCollection.ToString());
                return;
            }

            wwwLoader.Request(nftURL, WWWLoaderFactory.DataType.Text, null,
                (progress) =>
                {
                    OnDownloadProgress("Loading OpenSea data.", progress);
                },
                (data) =>
                {
                    // The picture request is started only after the metadata arrives, and its URL
                    // comes from that metadata. A failure in either request goes to
                    // OnDownloadError.
                    OpenSeaData nftData = OpenSeaData.Deserialize(data.DataText);
                    // Traits are forwarded only for these three sources, but the picture is still
                    // downloaded for any other source.
                    if (nftJsonSource == JsonSource.OpenSea || nftJsonSource == JsonSource.BlockchainOnline || nftJsonSource == JsonSource.OceanOnline)
                    {
                        OnNftDataReceived(nftCollection, OpenSeaDataToTordelioData(nftData, nftId));
                    }

                    // Get NFT Picture
                    wwwLoader.Request(nftData.ImageURL(), WWWLoaderFactory.DataType.Sprite, null,
                        (progress) =>
                        {
                            OnDownloadProgress("Loading NFT Picture.", progress);
                        },
                        (textureData) =>
                        {
                            OnNftPictureDownloaded(textureData.DataSprite);
                        }, OnDownloadError);
                }, OnDownloadError);
        }

        public void LoadTordelioData(NFTGroup nftGrp, int nftId)
        {
            Debug.Log("LoadTordelioData(" + nftGrp.ToString() + ", " + nftId.ToString() + ")" + " >> START");

            // CONSTRUCT URL
            string baseUrl = EnvironmentManager.GetEnvironmentValue("NFT_METADATA_URL",
                error =>
                {
                    OnErrorPromptUser("LoadTordelioData", error);

                });

            // An empty base URL is reported to OnDownloadError, the console and the user prompt,
            // and the method returns before any request is made.
            if (string.IsNullOrEmpty(baseUrl))
            {
                string error = "Server Manager: \n>>>> Backend URL is empty";
                OnDownloadError(error);
                Debug.LogError(error);
                OnErrorPromptUser?.Invoke("Server Manager", error);
                return;
            }

            // The key combines a fixed prefix with the collection's enum name, so each collection
            // needs its own environment entry.
            string slug = EnvironmentManager.GetEnvironmentValue("SLUG_" + nftGrp.ToString(),
                error =>
                {
                    OnErrorPromptUser("LoadTordelioData", error);

                });

            if (string.IsNullOrEmpty(slug))
            {
                string error = "Server Manager: \n>>>> Slug empty";
                OnDownloadError(error);
                Debug.LogError(error);
                OnErrorPromptUser.Invoke("Server Manager", error);
                return;
            }

            int blockchain_id = nftId;

            // With base "B", id 42 and slug "S", the URL becomes "B/42/S".
            string nftURL = string.Format("{0}/{1}/{2}", baseUrl, blockchain_id.ToString(), slug);

            OnSetNftJsonUrl(nftURL);

            wwwLoader.Request(nftURL, WWWLoaderFactory.DataType.Text, null,
                (progress) =>
                {
                    OnDownloadProgress("Loading Tordelio Server data.", progress);
                }, (data) =>
                {
                    // The response's traits member is passed on as a string and parsed a second
                    // time in ReadData.
                    ServerResponse nftData = JsonConvert.DeserializeObject<ServerResponse>(data.DataText);
                    ReadData(nftGrp, nftId, nftData.traits);
                }, (error) =>
                {
                    // The URL is put in front of the loader's message so the log shows which
                    // request failed.
                    error = "Download Error: " + nftURL + "\n" + error;
                    Debug.LogError(error);
                    OnDownloadError(error);
                }, false);

            Debug.Log("LoadTordelioData(" + nftGrp.ToString() + ", " + nftId.ToString() + ") >> END");
        }

        private void ReadData(NFTGroup nftGrp, int nftId, string json)
        {
            // OnNftDataReceived fires before OnDownloadComplete, so completion listeners can rely
            // on the data having been delivered.
            TraitsData nftData = JsonConvert.DeserializeObject<TraitsData>(json);
            OnNftDataReceived(nftGrp, nftData);
            OnDownloadComplete("Tordelio Server data Downloaded");
        }
    }
}
