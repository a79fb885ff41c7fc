using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace VelreLin.Factory
{
    /// <summary>
    /// Downloads a URL as text, texture, sprite or asset bundle on this component's coroutines,
    /// reporting start, progress each frame, and the result or the error.
    /// </summary>
    public class WWWLoaderFactory : MonoBehaviour
    {
        public enum DataType
        {
            Text,
            Texture,
            Sprite,
            AssetBundle
        }

        /// <summary>
        /// The downloaded data; only the field of the requested DataType is set (a Sprite request
        /// also gives its texture).
        /// </summary>
        public class RequestData
        {
            public string DataText;
            public Texture2D DataTexture;
            public Sprite DataSprite;
            public AssetBundle AssetBundle;
        }

        readonly Dictionary<string, RequestData> cache = new Dictionary<string, RequestData>();

        /// <summary>
        /// With useCache, a URL already downloaded as the same DataType answers from memory (an
        /// asset bundle cannot be loaded twice).
        /// </summary>
        public void Request(string url, DataType type, Action onStart, Action<float> onProgress, Action<RequestData> onComplete, Action<string> onError, bool useCache = false)
        {
            StartCoroutine(RequestRoutine(url, type, onStart, onProgress, onComplete, onError, useCache));
        }

        IEnumerator RequestRoutine(string url, DataType type, Action onStart, Action<float> onProgress, Action<RequestData> onComplete, Action<string> onError, bool useCache)
        {
            if (string.IsNullOrEmpty(url))
            {
                onError?.Invoke("WWWLoaderFactory.Request(" + type + "): the URL is empty.");
                yield break;
            }

            string cacheKey = type + "|" + url;
            if (useCache && cache.TryGetValue(cacheKey, out RequestData cached))
            {
                onStart?.Invoke();
                onProgress?.Invoke(1f);
                onComplete?.Invoke(cached);
                yield break;
            }

            using (UnityWebRequest www = CreateRequest(url, type))
            {
                onStart?.Invoke();
                UnityWebRequestAsyncOperation operation = www.SendWebRequest();
                while (!operation.isDone)
                {
                    onProgress?.Invoke(www.downloadProgress);
                    yield return null;
                }
                onProgress?.Invoke(1f);

                if (www.result != UnityWebRequest.Result.Success)
                {
                    onError?.Invoke(www.error);
                    yield break;
                }

                RequestData data = new RequestData();
                switch (type)
                {
                    case DataType.Text:
                        data.DataText = www.downloadHandler.text;
                        break;
                    case DataType.Texture:
                        data.DataTexture = DownloadHandlerTexture.GetContent(www);
                        break;
                    case DataType.Sprite:
                        data.DataTexture = DownloadHandlerTexture.GetContent(www);
                        data.DataSprite = Sprite.Create(data.DataTexture, new Rect(0, 0, data.DataTexture.width, data.DataTexture.height), new Vector2(0.5f, 0.5f));
                        break;
                    case DataType.AssetBundle:
                        data.AssetBundle = DownloadHandlerAssetBundle.GetContent(www);
                        break;
                }

                if (useCache)
                {
                    cache[cacheKey] = data;
                }
                onComplete?.Invoke(data);
            }
        }

        static UnityWebRequest CreateRequest(string url, DataType type)
        {
            switch (type)
            {
                case DataType.Texture:
                case DataType.Sprite:
                    return UnityWebRequestTexture.GetTexture(url);
                case DataType.AssetBundle:
                    return UnityWebRequestAssetBundle.GetAssetBundle(url);
                default:
                    return UnityWebRequest.Get(url);
            }
        }
    }
}
