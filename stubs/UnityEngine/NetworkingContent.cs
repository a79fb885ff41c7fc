// Stand-in for UnityEngine.Networking's texture and asset-bundle downloads (the bytes come over real HTTP; a texture is decoded from them, an asset bundle is a plain, empty bundle) and WWWForm's file fields (a multipart body).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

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

    public partial class UnityWebRequest
    {
        public static UnityWebRequest Get(Uri uri) => Get(uri.AbsoluteUri);
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private AssetBundle bundle;

        /// <summary>The bundle that the bytes received hold; null when nothing came.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && received.Length > 0) bundle = new AssetBundle(received);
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

namespace UnityEngine
{
    public partial class WWWForm
    {
        private readonly List<(string field, byte[] content, string fileName, string mimeType)> binaries = new List<(string, byte[], string, string)>();
        private readonly string boundary = Guid.NewGuid().ToString("N");

        /// <summary>A file field: from then on the form is sent as multipart/form-data.</summary>
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) =>
            binaries.Add((fieldName, contents ?? Array.Empty<byte>(), fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));

        private byte[] MultipartData()
        {
            using var body = new MemoryStream();
            void Write(string text) { var b = Encoding.UTF8.GetBytes(text); body.Write(b, 0, b.Length); }
            foreach (var f in fields)
                Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
            foreach (var bin in binaries)
            {
                Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + bin.field + "\"; filename=\"" + bin.fileName + "\"\r\nContent-Type: " + bin.mimeType + "\r\n\r\n");
                body.Write(bin.content, 0, bin.content.Length);
                Write("\r\n");
            }
            Write("--" + boundary + "--\r\n");
            return body.ToArray();
        }
    }
}
