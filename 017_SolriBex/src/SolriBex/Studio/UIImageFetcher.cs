/*
 * Base helpers for UI components that show remote images. GetSpriteFromUrl downloads a texture and
 * wraps it in a sprite. ResizeTexture makes a nearest-neighbour copy at a new size and destroys
 * the source. DestroyObj picks the destroy call that fits play or edit mode.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using SolriBex.DataManagement;

namespace SolriBex.Studio
{
    public class UIImageFetcher : MonoBehaviour
    {
        protected async UniTask<Sprite> GetSpriteFromUrl(string uri)
        {
            using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(uri))
            {
                var operation = request.SendWebRequest();
                // Polls the request once per frame until it completes. The using block disposes
                // the request on both the success and the failure path.
                while (!operation.isDone)
                    await UniTask.Yield();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    Texture2D texture = DownloadHandlerTexture.GetContent(request);
                    // Covers the whole texture with the pivot at its centre.
                    return Sprite.Create(texture, new Rect(0,0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                }

                // Any failed result yields null instead of an exception, so callers must check for
                // null.
                return null;
            }
        }

        protected Texture2D ResizeTexture(Texture2D texture, int textureWidth, int textureHeight)
        {
            Texture2D resizedTexture = new Texture2D(textureWidth, textureHeight, texture.format, false);

            // Copy the texture pixels to the resized texture
            Color[] pixels = texture.GetPixels(0, 0, texture.width, texture.height);
            Color[] resizedPixels = new Color[textureWidth * textureHeight];

            for (int y = 0; y < textureHeight; y++)
            {
                for (int x = 0; x < textureWidth; x++)
                {
                    // This is nearest-neighbour sampling, and u stays below 1, so the sample index
                    // stays in range. For example, with a 4-pixel-wide source and a 2-pixel
                    // target, x=1 gives u=0.5 and sampleX=2.
                    float u = (float)x / textureWidth;
                    float v = (float)y / textureHeight;
                    int sampleX = Mathf.FloorToInt(u * texture.width);
                    int sampleY = Mathf.FloorToInt(v * texture.height);
                    resizedPixels[y * textureWidth + x] = pixels[sampleY * texture.width + sampleX];
                }
            }

            resizedTexture.SetPixels(resizedPixels);
            resizedTexture.Apply();
            // The input texture is destroyed, so callers must use only the returned texture
            // afterwards.
            DestroyObj(texture);
            return resizedTexture;
        }
        
        public void DestroyObj(UnityEngine.Object r)
        {
            // Destroy is deferred and only valid in play mode. Edit mode needs DestroyImmediate.
            if (Application.isPlaying)
                Destroy(r);
            else
                DestroyImmediate(r);
        }
    }
}
