// Stand-in for UnityEngine.Networking's texture and asset-bundle downloads: the bytes come over real HTTP; a texture is decoded from them, an asset bundle is a plain (empty) bundle.
using System;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D decoded;

        /// <summary>The downloaded image, decoded on first use; null when the bytes are not an image the texture reads.</summary>
        public Texture2D texture
        {
            get
            {
                if (decoded == null && received.Length > 0)
                {
                    var tex = new Texture2D(2, 2);
                    if (tex.LoadImage(received)) decoded = tex;
                }
                return decoded;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private AssetBundle bundle;

        /// <summary>A plain bundle for any bytes received (its content is not read); null when nothing came.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && received.Length > 0) bundle = new AssetBundle();
                return bundle;
            }
        }

        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(), null);
    }
}
