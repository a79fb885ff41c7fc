/*
 * Fetches NFT metadata text and images from the network and caches them on local disk as one file
 * per token index. Range downloads skip indexes whose file already exists and start one request
 * per missing index through the WWW loader. Progress and completion are reported through the
 * public events. Picture downloads read each index's cached metadata to find the image address, so
 * the JSON files must be fetched before the pictures. Static helpers map a collection to its
 * metadata address, its token count and its collection page.
 */
using SolriBex.DataManagement;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using System;
using System.IO;
using VelreLin.Factory;
using UnityEngine;
using NFTGroup = SolriBex.DataManagement.Enum.NFTGroup;

namespace SolriBex.Viewer.Manager
{
    public class BlockchainManager : MonoBehaviour
    {
        private const string DOWNLOAD_PROGRESS_LABEL_JSON     = "Donwloading JSON to Local - ";
        private const string DOWNLOAD_PROGRESS_LABEL_PICTURE  = "Donwloading PICTURE to Local - ";

        /// <summary>
        /// Both events are invoked without a null check, so they must be assigned before any range
        /// download runs.
        /// </summary>
        public System.Action<string, float> OnDownloadProgress = null; 
        public System.Action<string>        OnDownloadComplete = null;

        /// <summary>
        /// Performs every network request, so it must be assigned before any download is started.
        /// </summary>
        public WWWLoaderFactory WwwLoader;

        private bool processBusy = false;
        /// <summary>
        /// Span used by progress reporting and shared by the JSON and picture ranges; a range
        /// started later overwrites it for both.
        /// </summary>
        private int  totalNftToDownload;

        //<<< OPERATIONS >>>---------------------------------------------------------------
        public void DownloadJsonToLocal(NFTGroup collection, int idx, Action<string, string> onComplete, Action<string> onError)
        {
            InternalDownloadJsonToLocal(collection, idx, onComplete, onError);
        }
        //--- 0001 ~ 0010
        public void DownloadJsonRangeToLocal(NFTGroup collection, int indexFrom, int indexTo, Action onComplete, Action<string> onError)
        {
            // Both bounds are inclusive, so 1 and 10 request up to ten files.
            InternalDownloadJsonRangeToLocal(collection, indexFrom, indexTo, onComplete, onError);
        }
        //--- 0001 ~ 10,000
        public void DownloadAllJsonsToLocal(NFTGroup collection, Action onComplete, Action<string> onError)
        {
            // Covers indexes 0 through TotalNft inclusive, so a count of 9999 means 10,000
            // candidate indexes.
            InternalDownloadAllJsonsToLocal(collection, onComplete, onError);
        }

        public void DownloadAllPicturesToLocal(NFTGroup collection, Action onComplete, Action<string> onError)
        {
            // Needs the cached JSON for each index, because the image address is read from it.
            InternalDownloadAllPicturesToLocal(collection, onComplete, onError);
        }

        //<<< INTERNAL OPERATIONS >>>--------------------
        private void InternalDownloadJsonToLocal(NFTGroup collection, int idx, Action<string, string> onComplete, Action<string> onError)
        {
            // Directory Secure
            string directory = NftManager.LocalJsonBlockchainDirectory(collection);            
            // The folder is created on demand so the write in the success callback has somewhere
            // to land.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Destination Secure
            string file    = directory + NftManager.LocalJsonFile(idx); //nftID
            string rootURL = BlockchainURL(collection, idx);            
            // Text request. On success the body is written to disk before onComplete receives the
            // path and text, so the file already exists when callers react.
            WwwLoader.Request(rootURL, WWWLoaderFactory.DataType.Text, null, null, (data) =>
            {
                Debug.Log(data.DataText);
                File.WriteAllText(file, data.DataText);
                Debug.Log("New NFt Json downloaded: " + file + " ;");
                onComplete(file, data.DataText);            
            }, (error) =>
            {
                // Failures are logged and passed on, and nothing is written.
                Debug.Log("Couldn't download (" + rootURL + "):" + error + ";");
                onError(error);
            });
        }

        private void InternalDownloadJsonRangeToLocal(NFTGroup collection, int indexFrom, int indexTo, Action onComplete, Action<string> onError)
        {
            // Stores the span, not the number of requests: a range of 0 to 9999 stores 9999,
            // though up to 10,000 files are fetched.
            totalNftToDownload = indexTo - indexFrom;
            string directory   = NftManager.LocalJsonBlockchainDirectory(collection);
            // One count per request still out and one for the loop: whichever ends last completes the range.
            int pending = 1;
            // Fires OnDownloadComplete and then onComplete exactly once, when the count reaches
            // zero.
            Action done = () => { if (--pending == 0) { OnDownloadComplete(DOWNLOAD_PROGRESS_LABEL_JSON + "done"); onComplete(); } };

            // The upper bound is inclusive. Existing files are skipped without a request, so
            // rerunning a range only fetches what is missing.
            for (int i = indexFrom; i < indexTo + 1; i++)
            {
                string file = directory + NftManager.LocalJsonFile(i);
                if (!File.Exists(file))
                {
                    pending++;
                    // Success and failure both call done, so a failed index still lets the range
                    // finish; onError may therefore be called several times for one range.
                    InternalDownloadJsonToLocal(collection, i, (f, v) => { InternalDownloadJsonRangeToLocalCheckLast(f, v); done(); }, e => { onError(e); done(); });
                }
            }
            // Releases the loop's own count, so a reply that arrives during the loop cannot
            // complete the range early. Trace 0..2 with file 1 present: pending goes 1, 2, 3, then
            // drops to 2 here, and the second reply completes the range. With every file present
            // it drops straight from 1 to 0 and completes at once.
            done();
        }

        private void InternalDownloadJsonRangeToLocalCheckLast(string file, string value)
        {
            // The file name without its extension must parse as the integer index, or int.Parse
            // throws. Example: index 250 with a span of 2500 reports "250 / 2500 (downloaded)" and
            // 0.1. The fraction follows the index, not the number of files finished.
            int    id       = int.Parse(Path.GetFileNameWithoutExtension(file));
            string progress = id.ToString() + " / " + totalNftToDownload.ToString()+ " (downloaded)";
            OnDownloadProgress(DOWNLOAD_PROGRESS_LABEL_JSON + progress, (float)id / totalNftToDownload);
        }

        private void InternalDownloadAllJsonsToLocal(NFTGroup collection, Action onComplete, Action<string> onError)
        {
            InternalDownloadJsonRangeToLocal(collection, 0, TotalNft(collection), onComplete, onError);
        }

        //--------------------------------------------------------------------------------
        private OpenSeaData LoadLocalJson(NFTGroup collection, int idx, Action<string> onError)
        {
            // Directory Secure
            string directory = NftManager.LocalJsonBlockchainDirectory(collection);
            // When the folder or the file is missing, this logs, calls onError and returns null;
            // callers test for null and stop.
            if (!Directory.Exists(directory))
            {
                string errorMessage = "Local Json folder no found: "+ directory + ";";
                Debug.LogError(errorMessage);
                onError(errorMessage);
                return null;
            }

            // file Secure
            string file = directory + NftManager.LocalJsonFile(idx);
            if (!File.Exists(file))
            {
                string errorMessage = "Local Json File no found: " + file + ";";
                Debug.LogError(errorMessage);
                onError(errorMessage);
                return null;
            }
            
            // Parsing is left to OpenSeaData.Deserialize, and its result is returned as is.
            return OpenSeaData.Deserialize(File.ReadAllText(file));
        }

        //--------------------------------------------------------------------------------
        private void InternalDownloadAllPicturesToLocal(NFTGroup collection, Action onComplete, Action<string> onError)
        {
            InternalDownloadPictureRangeToLocal(collection, 0, TotalNft(collection), onComplete, onError);
        }

        //Download one picture and store as local file
        private void InternalDownloadPictureToLocal(NFTGroup collection, int idx, Action<string, string> onComplete, Action<string> onError)
        {
            // Directory Secure
            string directory = LocalPictureDirectory(collection);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Not download if already exist.
            string file = directory + LocalPictureFile(idx);
            // An existing picture is kept, and neither callback runs for this index.
            if (File.Exists(file))
            {
                return;
            }

            // Read collection Url from file.
            OpenSeaData jsonData = LoadLocalJson(collection, idx, onError);
            // LoadLocalJson has already reported the error through onError, so only a log line is
            // added here.
            if (jsonData == null)
            {
                Debug.Log("Couldn't load json data.");
                return;
            }

            string rootURL = jsonData.ImageURL();
            // The texture reply is re-encoded to PNG by SaveTextureAsPNG before onComplete runs.
            // onComplete receives only the path, with no text.
            WwwLoader.Request(rootURL, WWWLoaderFactory.DataType.Texture, null, null, (data) =>
            {                
                SaveTextureAsPNG(data.DataTexture, file);                
                Debug.Log("New Picture Json downloaded: " + file + " ;");
                onComplete(file, null);
            }, (error) =>
            {
                Debug.Log("Couldn't download (" + rootURL + "):" + error + ";");
                onError(error);
            });
        }

        //--- 0001 ~ 0010
        private void InternalDownloadPictureRangeToLocal(NFTGroup collection, int indexFrom, int indexTo, Action onComplete, Action<string> onError)
        {
            // Uses the same inclusive range and pending counter as the JSON range, but checks
            // picture files instead of JSON files.
            totalNftToDownload = indexTo - indexFrom;
            string directory = LocalPictureDirectory(collection);
            int pending = 1;
            Action done = () => { if (--pending == 0) { OnDownloadComplete(DOWNLOAD_PROGRESS_LABEL_PICTURE + "done"); onComplete(); } };

            for (int i = indexFrom; i < indexTo + 1; i++)
            {
                string file = directory + LocalPictureFile(i);
                if (!File.Exists(file))
                {
                    pending++;
                    // Each missing index is counted before its request starts, and both outcomes
                    // release that count through done.
                    InternalDownloadPictureToLocal(collection, i, (f, v) => { InternalDownloadPictureRangeToLocalCheckLast(f, v); done(); }, e => { onError(e); done(); });
                }
            }
            // Releases the loop's count; whichever finishes last, the loop or the final reply,
            // completes the range.
            done();
        }

        private void InternalDownloadPictureRangeToLocalCheckLast(string file, string value)
        {
            // Uses the same index-from-file-name parse and index-over-span fraction as the JSON
            // progress.
            int    id       = int.Parse(Path.GetFileNameWithoutExtension(file));
            string progress = id.ToString() + " / " + totalNftToDownload.ToString() + " (downloaded)";
            OnDownloadProgress(DOWNLOAD_PROGRESS_LABEL_PICTURE + progress, (float)id / totalNftToDownload);
        }

        //--------------------------------------------------------------------------------
        private void SaveTextureAsPNG(Texture2D texture, string filePath)
        {
            // Create a temporary render texture
            RenderTexture renderTexture = RenderTexture.GetTemporary(texture.width, texture.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);

            // Copy the texture data to the render texture
            Graphics.Blit(texture, renderTexture);

            // Create a read texture to retrieve the pixel data
            RenderTexture previousRenderTexture = RenderTexture.active;
            // ReadPixels copies from whichever render texture is active, so the blitted copy is
            // made active for the read and the previous one is restored right after. Going through
            // a render texture lets the pixels be read even when the source texture itself is not
            // CPU-readable.
            RenderTexture.active = renderTexture;
            // Created at the source size, so the read rectangle starting at 0,0 covers the whole
            // image.
            Texture2D readTexture = new Texture2D(texture.width, texture.height);
            readTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            readTexture.Apply();
            RenderTexture.active = previousRenderTexture;

            // Release the temporary render texture
            RenderTexture.ReleaseTemporary(renderTexture);

            // Encode the read texture as PNG
            byte[] textureData = readTexture.EncodeToPNG();

            // Save the PNG file to the specified path
            File.WriteAllBytes(filePath, textureData);

            // Clean up the read texture
            Destroy(readTexture);
        }

        //---------------------------------------------------
        private string LocalPictureFile(int nftId)
        {
            // nftId to image id.
            return nftId.ToString() + ".png";
        }

        //--------------------------------------------------
        public static string LocalPictureDirectory(NFTGroup collection)
        {
            // Swaps the "/Assets" segment of the application data path for a per-collection
            // picture folder. In the editor, where the data path ends in /Assets, the pictures
            // therefore sit beside the Assets folder rather than inside it.
            string directory = Application.dataPath.Replace("/Assets", "/NFT/Picture/" + collection.ToString() + " /");

            return directory;
        }

        //--------------------------------------------------
        public static string BlockchainURL(NFTGroup nftCollection, int index)
        {
            // Each supported collection appends the index to its own metadata base address. A null
            // return means no address is known for that collection.
            switch (nftCollection)
            {
                case NFTGroup.AZ:
                    return "https://ipfs.io/ipfs/QmZcH4YvBVVRJtdn4RdbaqgspFU8gH6P9vomDpBVpAL3u4/" + index.ToString();
                case NFTGroup.BA:
                    return "https://ipfs.io/ipfs/QmeSjSinHpPnmXmspMjwiXyN6zS4E9zccariGR3jxcaWtq/" + index.ToString();
                case NFTGroup.WIZZARDS_DRAGONS:
                    return null;
                case NFTGroup.BK:
                    return "https://nft-datastore.studio.example/betakkuma/" + index.ToString();
                case NFTGroup.BN:
                    return "https://ipfs.io/ipfs/QmdYeDpkVZedk1mkGodjNmF35UNxwafhFLVvsHrWgJoz6A/beanz_metadata/" + index.ToString();
                case NFTGroup.EM:
                    return "https://elementals-metadata.azuki.com/elemental/" + index.ToString();
                case NFTGroup.PP:
                    return "https://api.pudgypenguins.io/lil/" + index.ToString();
                case NFTGroup.MOONBIRDS:
                    return "https://ipfs.io/ipfs/bafybeibc5sgo2plmjkq2tzmhrn54bk3crhnc23zd2msg4ea7a4pxrkgfna/" + index.ToString();
                case NFTGroup.WORLD_OF_WOMEN:
                    return "https://ipfs.io/ipfs/QmUmPssMMJMcxPepAPQdSQVBSHnKFKJ3bLUjink4VKC2ns/" + index.ToString() + "/metadata.json";
                default:
                    Debug.LogError("BlockchainURL(" + nftCollection.ToString() + "): Unsupported Collection.");
                    break;
            }

            return null;
        }

        #region TOTAL_NFT
        /// <summary>
        /// Token count used as the inclusive upper index of full downloads. Unsupported collections
        /// log an error and give 0.
        /// </summary>
        public static int TotalNft(NFTGroup nftCollection)
        {
            int totalNft = 0;

            switch (nftCollection)
            {
                case NFTGroup.AZ:
                    totalNft = 9999;
                    break;
                case NFTGroup.BA:
                    totalNft = 9999;
                    break;
                case NFTGroup.WIZZARDS_DRAGONS:
                    totalNft = 9999;
                    break;
                case NFTGroup.BN:
                    totalNft = 19950;
                    break;
                case NFTGroup.BK:
                    totalNft = 2500;
                    break;
                case NFTGroup.EM:
                    totalNft = 19999;
                    break;
                case NFTGroup.KK:
                    totalNft = 19999;
                    break;
                case NFTGroup.METAMAHS_NFT:
                    totalNft = 3000;
                    break;
                case NFTGroup.PP:
                    totalNft = 19999;
                    break;
                case NFTGroup.MOONBIRDS:
                    totalNft = 9999;
                    break;
                case NFTGroup.WORLD_OF_WOMEN:
                    totalNft = 3333;
                    break;
                default:
                    totalNft = 0;
                    Debug.LogError("TotalNft(" + nftCollection.ToString() + "): Unsupported Collection.");
                    break;
            }

            return totalNft;
        }
        #endregion

        #region URL_COLLECTION
        public static string CollectionURLPage(NFTGroup nftCollection)
        {
            // Maps a collection to its marketplace page. Unsupported collections log an error and
            // return null.
            switch (nftCollection)
            {
                case NFTGroup.AZ:
                    return "https://opensea.io/collection/azuki";
                case NFTGroup.BA:
                    return "https://opensea.io/collection/boredapeyachtclub";
                case NFTGroup.WIZZARDS_DRAGONS:
                    return "";
                case NFTGroup.BK:
                    return "https://opensea.io/collection/betakkumanft";
                case NFTGroup.BN:
                    return "https://opensea.io/collection/beanzofficial";
                case NFTGroup.EM:
                    return "https://opensea.io/collection/azukielementals";
                case NFTGroup.PP:
                    return "https://opensea.io/collection/lilpudgys";
                case NFTGroup.MOONBIRDS:
                    return "https://opensea.io/collection/pudgypenguins";
                case NFTGroup.WORLD_OF_WOMEN:
                    return "";
                default:
                    Debug.LogError("CollectionURLPage(" + nftCollection.ToString() + "): Unsupported Collection.");
                    break;
            }

            return null;
        }

        #endregion
    }
}
