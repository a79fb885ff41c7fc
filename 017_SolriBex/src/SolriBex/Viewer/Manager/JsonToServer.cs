/*
 * Pushes NFT trait data to a remote asset endpoint as JSON PUT requests, reporting each outcome to
 * the UI through OnTraitsUpdateDone. Three public entry points pick the source: every local JSON
 * file of a group, the file at one index, or the TraitsData set earlier with SetCurrentTraitsData.
 * Every route builds an NftData whose CollectionID is the slug of the AssetBuilder config matching
 * _currentNftGroup, then hands it to the upload coroutine. For a bulk run, UpdateAllData sends
 * files one by one, and the upload coroutine raises _isFinished to let the loop move on.
 */
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Loyalty;

namespace SolriBex.Viewer.Manager
{
    public class JsonToServer : MonoBehaviour
    {
        private const string AUTH_HEADER = "Authorization";
        /// <summary>
        /// Sent unchanged as the Authorization header value on every request.
        /// </summary>
        private const string TOKEN_ID = "Bearer <ACCESS_TOKEN>";
        private const string URI = "https://api-staging.example/ms/web3/svc/v1/bytes/asset";

        // Callback to UI when new traits are updated to server
        public Action<UpdateStatus, string> OnTraitsUpdateDone;

        public Func<string> OnGetAuthor;

        private AssetBuilder _assetBuilder;
        private NFTGroup _currentNftGroup;
        private TraitsData _currentTraitsData;
        private int _currentNftIndex;

        //For Log Purpose
        private int _internalCounter;

        /// <summary>
        /// Raised by UpdateDataToStaging after either outcome, so a failed upload does not stall
        /// UpdateAllData.
        /// </summary>
        private bool _isFinished;
        private string[] _jsonFilePaths;

        public void SetCurrentTraitsData(TraitsData dt)
        {
            _currentTraitsData = dt;
        }

        private void OnEnable()
        {
            _assetBuilder = GetComponent<AssetBuilder>();
        }

        /// <summary>
        /// Resolves the group's JSON files first and starts the bulk upload only if the directory
        /// could be listed.
        /// </summary>
        public void UpdateAllTraits(NFTGroup group)
        {
            _currentNftGroup = group;

            if (!GetJsonPaths())
            {
                return;
            }

            StartCoroutine(UpdateAllData());
        }

        /// <summary>
        /// Any idx outside the listed files makes the array access in GetTraitsFromJson throw.
        /// </summary>
        public void UpdateTraitsAtIndex(NFTGroup group, int idx)
        {
            _currentNftGroup = group;
            _currentNftIndex = idx;

            if (!GetJsonPaths())
            {
                return;
            }

            var nftStruct = GetTraitsFromJson(_currentNftIndex);
            StartCoroutine(UpdateDataToStaging(nftStruct));
        }

        /// <summary>
        /// Uses the data given to SetCurrentTraitsData, so that must be called first.
        /// </summary>
        public void UpdateCurrentNftTraits(NFTGroup group)
        {
            _currentNftGroup = group;
            var nftStruct = GetTraitsFromServer(_currentTraitsData);
            StartCoroutine(UpdateDataToStaging(nftStruct));
        }

        /// <summary>
        /// Returns false after reporting Failed for any exception from the directory listing, such
        /// as a missing folder.
        /// </summary>
        private bool GetJsonPaths()
        {
            if (_jsonFilePaths != null && _jsonFilePaths.Length > 0)
            {
                Array.Clear(_jsonFilePaths,0, _jsonFilePaths.Length);
            }
            try
            {
                _jsonFilePaths = Directory.GetFiles(NftManager.LocalJsonTordelioDirectory(_currentNftGroup), "*.json");
            }
            catch (Exception)
            {
                OnTraitsUpdateDone?.Invoke(UpdateStatus.Failed, "Json File Does not exist yet!");
                return false;
            }

            return true;
        }

        private IEnumerator UpdateAllData()
        {
            // Each pass clears _isFinished, starts one upload and yields until it is set again, so
            // at most one request is in flight.
            for (var i = 0; i < _jsonFilePaths.Length; i++)
            {
                var idx = i;
                _internalCounter = idx + 1;
                var nftStruct = GetTraitsFromJson(idx);
                _isFinished = false;
                StartCoroutine(UpdateDataToStaging(nftStruct));
                yield return new WaitUntil(() => _isFinished);
            }
        }

        private NftData GetTraitsFromServer(TraitsData dt)
        {
            var nftData = new NftData();
            var attributes = new List<OpenSeaAttribute>();
            
            // Copies each server attribute's value and trait_type into the OpenSeaAttribute shape
            // used for upload.
            foreach (var attrib in dt.attributes)
            {
                var newAttrib = new OpenSeaAttribute
                {
                    Value = attrib.value, TraitType = attrib.trait_type
                };
                attributes.Add(newAttrib);
            }

            nftData.Attributes = attributes.ToArray();  
            
            nftData.CollectionID = _assetBuilder.Configs.Find((x) => x.group == _currentNftGroup).slug; 
            
            nftData.tokenID = dt.id;

            return nftData;
        }

        /// <summary>
        /// Token ID comes from the file name, so "42.json" gives 42; a name that is not an integer
        /// makes int.Parse throw.
        /// </summary>
        private NftData GetTraitsFromJson(int idx)
        {
            var jsonPath = _jsonFilePaths[idx];
            
            var traitsData = File.ReadAllText(jsonPath);
            
            var nftData = Newtonsoft.Json.JsonConvert.DeserializeObject<OpenSeaData>(traitsData);
            
            var nftStruct = new NftData
            {
                Attributes = nftData.Attributes.ToArray(),
                CollectionID = _assetBuilder.Configs.Find((x) => x.group == _currentNftGroup).slug, 
                tokenID = int.Parse(Path.GetFileNameWithoutExtension(jsonPath))
            };
            return nftStruct;
        }
        
        private IEnumerator UpdateDataToStaging(NftData data)
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(data);

            using (var request = UnityWebRequest.Put(URI, json))
            {
                request.SetRequestHeader(AUTH_HEADER, TOKEN_ID);

                // Send the request and wait for the response
                yield return request.SendWebRequest();

                // Check for errors
                if (request.result == UnityWebRequest.Result.Success)
                {
                    Debug.Log("Update Data Success: " + request.downloadHandler.text);
                    var traitsIndex = string.Empty;
                    if (_jsonFilePaths != null && _jsonFilePaths.Length > 0)
                    {
                        // With 10 listed files during the third bulk upload, this gives "3 / 10";
                        // it stays empty only when no paths were ever listed.
                        traitsIndex = $"{_internalCounter} / {_jsonFilePaths.Length}";
                    }
                    OnTraitsUpdateDone?.Invoke(UpdateStatus.Success, $"[{data.CollectionID}]-[{data.tokenID}] {traitsIndex}");
                }
                else
                {
                    Debug.LogError("Update Data Failed: " + request.error);
                    OnTraitsUpdateDone?.Invoke(UpdateStatus.Failed, request.error);
                }

                // Set after the callback fires, so a UI reacting to the result runs before the
                // bulk loop advances.
                _isFinished = true;
            }
        }
    }
}
