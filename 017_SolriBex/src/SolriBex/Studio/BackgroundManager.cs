/*
 * Loads, caches and offers background choices for avatars: preset images and colors for each token
 * symbol, images the user uploaded, and recent colors. Image presets and uploads both go through
 * LoadTexturesAsync. For each URL it reads the matching file from persistentDataPath if that file
 * exists; otherwise it downloads the image, shrinks it to 100×100 and saves it there as PNG. It
 * then keeps the texture in memory, keyed by URL. The fetch methods fill the lists that the Select
 * methods index into, so a Select call only works after the matching fetch. Each Select raises an
 * event with the chosen URL or color string; it does not apply the choice. Initialize ties
 * downloads and file reads to this object's destruction, so it should run before them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Utilities.WebRequestRest;

namespace SolriBex.Studio
{
    /// <summary>
    /// Manages background presets, uploads, and caching
    /// </summary>
    public class BackgroundManager : MonoBehaviour
    {
        // Caches
        private Dictionary<string, string[]>         _imageUrlCache    = new Dictionary<string, string[]>();
        /// <summary>
        /// Like _imageUrlCache above, this is keyed by byte symbol and never expires, so a second
        /// fetch for the same symbol skips the API.
        /// </summary>
        private Dictionary<string, string[]>         _colorCache       = new Dictionary<string, string[]>();
        /// <summary>
        /// Keyed by URL. Textures stay here for the object's lifetime and are shared with the
        /// preset and uploaded lists.
        /// </summary>
        private Dictionary<string, Texture2D>        _textureCache     = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Keyed by upload id. It is rebuilt on every FetchUploadedBackgrounds and is the only
        /// check DeleteUploadedBackground makes.
        /// </summary>
        private Dictionary<int, Texture2D>           _uploadedImageCache = new Dictionary<int, Texture2D>();
        
        // Collections
        private List<(string, Texture2D)>            _presetBackgrounds  = new List<(string, Texture2D)>();
        /// <summary>
        /// Holds (URL, texture) pairs; the Select methods hand only the URL to listeners.
        /// </summary>
        private List<(string, Texture2D)>            _uploadedBackgrounds = new List<(string, Texture2D)>();
        private List<string>                         _availableColors   = new List<string>();
        /// <summary>
        /// Filled from the API plus any colors stored in PlayerPrefs, and appended to locally with
        /// no size limit.
        /// </summary>
        private List<string>                         _recentColors      = new List<string>();
        
        // Events
        public Action<Texture2D[]> OnBackgroundPresetsUpdated;
        public Action<Texture2D[]> OnUploadedBackgroundsUpdated;
        public Action<string[]>    OnColorPresetsUpdated;
        public Action<string[]>    OnRecentColorsUpdated;
        public Action              OnImageUploadSuccess;
        public Action<string>      OnBackgroundImageSelected;
        public Action<string>      OnBackgroundColorSelected;

        private const string ImageDef = "image";
        private const string ColorDef = "color";
        
        // Image size - constant
        private const int TextureWidth  = 100;
        private const int TextureHeight = 100;
        
        // Cancellation token
        private System.Threading.CancellationToken _cancellationToken;


        /// <summary>
        /// Until this runs, the token is the default one, which never cancels, so downloads and
        /// file reads would not stop when the object is destroyed.
        /// </summary>
        public void Initialize()
        {
            // Setup cancellation token that is tied to this MonoBehaviour's lifetime
            _cancellationToken = this.GetCancellationTokenOnDestroy();
        }
        
        /// <summary>
        /// Fetches all background presets and updates cache
        /// </summary>
        public async UniTask FetchPresets(string byteSymbol)
        {
            // Both requests run at once. If one gets a failed response, it is logged inside
            // FetchBackgroundPresets and the other still completes.
            await UniTask.WhenAll(
                FetchBackgroundPresets(ImageDef, byteSymbol),
                FetchBackgroundPresets(ColorDef, byteSymbol)
            );
        }
        
        /// <summary>
        /// Fetches background presets by type
        /// </summary>
        public async UniTask FetchBackgroundPresets(string backgroundType, string byteSymbol)
        {
            if (string.IsNullOrEmpty(backgroundType) || string.IsNullOrEmpty(byteSymbol))
            {
                Debug.LogError("[BackgroundManager] Invalid parameters for fetching backgrounds");
                return;
            }
            
            // Check cache first
            if (backgroundType == ImageDef && _imageUrlCache.TryGetValue(byteSymbol, out var cachedImages))
            {
                // Cached URLs whose textures never loaded are dropped here. For example, 4 URLs
                // with 3 textures makes the lengths differ, so UpdatePresetBackgrounds keeps the
                // old list while the event still gets the 3 textures.
                var textures = cachedImages.Select(GetTexture).Where(t => t != null).ToArray();
                UpdatePresetBackgrounds(cachedImages, textures);
                OnBackgroundPresetsUpdated?.Invoke(textures);
                return;
            }
            
            // Colors need no loading, so a cache hit only rebuilds the list and raises the event.
            if (backgroundType == ColorDef && _colorCache.TryGetValue(byteSymbol, out var colors))
            {
                UpdateColorPresets(colors);
                OnColorPresetsUpdated?.Invoke(colors);
                return;
            }
            
            // Fetch from API
            var fetchBackgroundRequest = new FetchBackgroundRequest
            {
                ByteSymbol     = byteSymbol,
                BackgroundType = backgroundType
            };

            var backgroundPresetResponse = await StudioAPI.GetBackgroundPreset(fetchBackgroundRequest);
            var response                 = backgroundPresetResponse.Item1;
            var ok                       = backgroundPresetResponse.Item2;
            
            if (!DesktopAppUtils.IsResultOK(ok))
            {
                Debug.LogError($"[BackgroundManager] Failed to fetch {backgroundType} presets: {response}");
                return;
            }
            
            // Only the Background string of each entry is kept. It is treated as a URL for images
            // and as a color value for colors.
            var backgrounds = response.Backgrounds.Select(x => x.Background).ToArray();
            
            // Process based on type
            if (backgroundType == ImageDef)
            {
                // Cache URLs
                _imageUrlCache[byteSymbol] = backgrounds;
                
                // Load textures
                await LoadTexturesAsync(backgrounds);
                
                // Update with textures
                var textures = backgrounds.Select(GetTexture).Where(t => t != null).ToArray();
                // Same length rule as the cache path: if any texture failed to load,
                // _presetBackgrounds keeps its previous contents.
                UpdatePresetBackgrounds(backgrounds, textures);
                OnBackgroundPresetsUpdated?.Invoke(textures);
            }
            else if (backgroundType == ColorDef)
            {
                // Cached and raised unfiltered. Only _availableColors drops null or empty entries,
                // so event indexes can differ from SelectColor indexes.
                _colorCache[byteSymbol] = backgrounds;
                UpdateColorPresets(backgrounds);
                OnColorPresetsUpdated?.Invoke(backgrounds);
            }
            
            // Also reached for a type that is neither image nor color; in that case the API is
            // called but nothing is stored.
            Debug.Log($"[BackgroundManager] {backgroundType} presets fetched successfully.");
        }
        
        /// <summary>
        /// Fetches uploaded user backgrounds
        /// </summary>
        public async UniTask FetchUploadedBackgrounds()
        {
            var backgroundUploadedResponseRes = await StudioAPI.GetBackgroundUploaded();
            var response                      = backgroundUploadedResponseRes.Item1;
            var ok                            = backgroundUploadedResponseRes.Item2;
            
            if (!DesktopAppUtils.IsResultOK(ok))
            {
                Debug.LogError($"[BackgroundManager] Failed to fetch uploaded backgrounds: {response}");
                return;
            }
            
            var imageUrls = response.BackgroundImages.Select(x => x.ImageUrl).ToArray();
            
            // Load textures
            await LoadTexturesAsync(imageUrls);
            
            // Update cache
            _uploadedImageCache.Clear();
            // Only uploads whose texture loaded get an entry. If an id appears twice, the later
            // item wins.
            foreach (var item in response.BackgroundImages)
            {
                if (_textureCache.TryGetValue(item.ImageUrl, out var texture))
                {
                    _uploadedImageCache[item.Id] = texture;
                }
            }
            
            // The textures come in dictionary order. If any load failed, this array is shorter
            // than imageUrls, and UpdateUploadedBackgrounds then keeps the previous list.
            var textures = _uploadedImageCache.Values.ToArray();
            UpdateUploadedBackgrounds(imageUrls, textures);
            OnUploadedBackgroundsUpdated?.Invoke(textures);
            
            Debug.Log("[BackgroundManager] Uploaded backgrounds fetched successfully.");
        }
        
        /// <summary>
        /// Fetches user's recent colors
        /// </summary>
        public async UniTask<bool> FetchRecentColors(int limit = 10)
        {
            // Zero or a negative limit reports failure without making a request.
            if (limit <= 0)
                return false;
                
            // If we have enough cached colors, use them
            if (_recentColors.Count >= limit)
            {
                // With 12 colors held and a limit of 10, the first 10 are sent and no request is
                // made. The held colors may include ones added through AddLocalRecentColor.
                OnRecentColorsUpdated?.Invoke(_recentColors.GetRange(0, limit).ToArray());
                return true;
            }
            
            // Fetch from API
            var recentColorsResponseRes = await StudioAPI.GetRecentColors(limit);
            var response                = recentColorsResponseRes.Item1;
            var ok                      = recentColorsResponseRes.Item2;
            
            if (!DesktopAppUtils.IsResultOK(ok))
            {
                Debug.LogError($"[BackgroundManager] Failed to fetch recent colors: {response}");
                return false;
            }
            
            _recentColors ??= new List<string>();
            // The API colors replace the list, which discards colors added locally before this
            // fetch.
            _recentColors.Clear();
            _recentColors.AddRange(response.Colors.Select(x => x.Color));
            
            // Check for cached colors in PlayerPrefs
            if (PlayerPrefs.HasKey("RecentColors"))
            {
                string colorsStr = PlayerPrefs.GetString("RecentColors");
                // Takes every bracketed six-digit hex color, so "[#FF8800][#00AAFF]" yields two
                // entries; any other text in the string is ignored.
                string pattern = @"\[(#[0-9A-Fa-f]{6})\]";
                var matches = Regex.Matches(colorsStr, pattern);
                foreach (Match match in matches)
                {
                    // Stored colors are appended after the API ones without removing duplicates,
                    // so the list can grow past the limit.
                    _recentColors.Add(match.Groups[1].Value);
                }
            }
            
            OnRecentColorsUpdated?.Invoke(_recentColors.ToArray());
            return true;
        }
        
        /// <summary>
        /// Uploads a background image
        /// </summary>
        public async UniTask UploadBackgroundImage(Texture2D texture, string filePath)
        {
            // The texture is only checked for null; the upload sends the file at filePath.
            if (texture == null || string.IsNullOrEmpty(filePath))
            {
                Debug.LogError("[BackgroundManager] Invalid texture or file path for upload");
                return;
            }
            
            var uploadBackgroundImageResponseRes = await StudioAPI.AddBackgroundUpload(filePath);
            var response                         = uploadBackgroundImageResponseRes.Item1;
            var ok                               = uploadBackgroundImageResponseRes.Item2;
            
            if (!DesktopAppUtils.IsResultOK(ok))
            {
                Debug.LogError($"[BackgroundManager] Failed to upload background: {response}");
                return;
            }
            
            OnImageUploadSuccess?.Invoke();
            // Not awaited. This method returns once the upload succeeds, and the list refresh and
            // its event come later.
            FetchUploadedBackgrounds().Forget();
            Debug.Log("[BackgroundManager] Background image uploaded successfully.");
        }
        
        /// <summary>
        /// Deletes an uploaded background
        /// </summary>
        public async UniTask DeleteUploadedBackground(int imageId)
        {
            // Only ids from the last uploaded-backgrounds fetch whose texture loaded can be
            // deleted.
            if (!_uploadedImageCache.ContainsKey(imageId))
            {
                Debug.LogError("[BackgroundManager] Invalid image ID for deletion");
                return;
            }
            
            var backgroundUploadedResponseRes = await StudioAPI.DeleteBackgroundUpload(imageId);
            var deleted                       = backgroundUploadedResponseRes.Item1;
            var ok                            = backgroundUploadedResponseRes.Item2;
            
            if (!DesktopAppUtils.IsResultOK(ok))
            {
                Debug.LogError($"[BackgroundManager] Failed to delete background: {deleted}");
                return;
            }
            
            // Only the id map changes. _uploadedBackgrounds and the texture cache keep the image
            // until the next fetch.
            _uploadedImageCache.Remove(imageId);
        }
        
        /// <summary>
        /// Adds a color to recent colors list locally
        /// </summary>
        public void AddLocalRecentColor(string color)
        {
            // No duplicate check or limit, and nothing is sent to the API or saved to PlayerPrefs
            // here.
            _recentColors.Add(color);
        }
        
        /// <summary>
        /// Selects a background image by index
        /// </summary>
        public void SelectBackgroundImage(int index)
        {
            if (index < 0 || index >= _presetBackgrounds.Count)
            {
                Debug.LogError("[BackgroundManager] Index out of range for background selection");
                return;
            }
            
            // Passes the URL, not the texture.
            OnBackgroundImageSelected?.Invoke(_presetBackgrounds[index].Item1);
        }
        
        /// <summary>
        /// Selects an uploaded image by index
        /// </summary>
        public void SelectUploadedImage(int index)
        {
            if (index < 0 || index >= _uploadedBackgrounds.Count)
            {
                Debug.LogError("[BackgroundManager] Index out of range for background selection");
                return;
            }
            
            OnBackgroundImageSelected?.Invoke(_uploadedBackgrounds[index].Item1);
        }
        
        /// <summary>
        /// Selects a color by index
        /// </summary>
        public void SelectColor(int index)
        {
            if (index < 0 || index >= _availableColors.Count)
            {
                Debug.LogError("[BackgroundManager] Index out of range for color selection");
                return;
            }
            
            OnBackgroundColorSelected?.Invoke(_availableColors[index]);
        }
        
        /// <summary>
        /// Selects a recent color by index
        /// </summary>
        public void SelectRecentColor(int index)
        {
            if (index < 0 || index >= _recentColors.Count)
            {
                Debug.LogError("[BackgroundManager] Index out of range for color selection");
                return;
            }
            
            OnBackgroundColorSelected?.Invoke(_recentColors[index]);
        }



        #region Texture Methods

        /// <summary>
        /// Only the file name part of the URL is used, so two URLs ending in the same name share
        /// one file on disk.
        /// </summary>
        private string GetFilePath(string url) => Path.Combine(Application.persistentDataPath, Path.GetFileName(url));

        async UniTask LoadTexturesAsync(string[] urls)
        {
            // Evaluated lazily as the loop runs. A URL listed twice is therefore loaded only once,
            // provided its first load succeeded and was cached before the duplicate is reached.
            var uncachedUrls = urls.Where(u => !_textureCache.ContainsKey(u));
            
            foreach (var url in uncachedUrls)
            {
                var filePath = GetFilePath(url);
                Texture2D texture;

                // A file on disk takes priority over the network and is not resized again.
                if (File.Exists(filePath))
                {
                    texture = await LoadTextureFromFileAsync(filePath);
                }
                else
                {
                    texture = await DownloadTextureAsync(url);
                    // A null download skips the resize and is left out of the cache.
                    if (texture != null)
                        texture = ResizeTexture(texture);
                    
                    if (texture != null)
                    {
                        // Saved only for fresh downloads, so later runs read the file instead of
                        // downloading.
                        await SaveTextureAsync(texture, filePath);
                    }
                }
                
                if (texture != null)
                {
                    _textureCache[url] = texture;
                }
            }
        }

        async UniTask<Texture2D> DownloadTextureAsync(string url)
        {
            return await Rest.DownloadTextureAsync(url, cancellationToken: _cancellationToken);
        }

        Texture2D ResizeTexture(Texture2D texture)
        {
            // Keeps the source format and has no mipmaps.
            var resizedTexture = new Texture2D(TextureWidth, TextureHeight, texture.format, false);
            
            // Nearest-neighbour resize
            Color[] originalPixels = texture.GetPixels(0, 0, texture.width, texture.height);
            Color[] resizedPixels = new Color[TextureWidth * TextureHeight];
            
            for (int y = 0; y < TextureHeight; y++)
            {
                for (int x = 0; x < TextureWidth; x++)
                {
                    // Each target pixel takes the source pixel at the same fraction of the width
                    // and height. For a 400-pixel-wide source, x = 37 gives u = 0.37 and srcX =
                    // 148. The largest x, 99, maps to 396, which stays inside the source.
                    float u = (float)x / TextureWidth;
                    float v = (float)y / TextureHeight;
                    
                    // Convert normalized coordinates to source pixel coordinates
                    int srcX = Mathf.FloorToInt(u * texture.width);
                    int srcY = Mathf.FloorToInt(v * texture.height);
                    
                    // Set the pixel
                    resizedPixels[y * TextureWidth + x] = originalPixels[srcY * texture.width + srcX];
                }
            }
            
            resizedTexture.SetPixels(resizedPixels);
            resizedTexture.Apply();
            
            // Clean up original texture
            DestroyObj(texture);
            return resizedTexture;
        }
        
        /// <summary>
        /// In play mode Destroy takes effect at the end of the frame; outside play mode only
        /// DestroyImmediate can be used.
        /// </summary>
        public void DestroyObj(UnityEngine.Object r)
        {
            if (Application.isPlaying) {
                UnityEngine.Object.Destroy(r);
            }
            else
            {
                UnityEngine.Object.DestroyImmediate(r);
            }
        }

        async UniTask SaveTextureAsync(Texture2D texture, string path)
        {
            // PNG encoding uses the Unity API and stays on the calling thread; only the file write
            // moves to the thread pool.
            var pngData = texture.EncodeToPNG();
            await UniTask.RunOnThreadPool(() => File.WriteAllBytes(path, pngData));
        }

        async UniTask<Texture2D> LoadTextureFromFileAsync(string path)
        {
            // Both the thread-pool hop and the file read take the destroy token, so destroying the
            // object cancels a pending read.
            var textureBytes = await UniTask.RunOnThreadPool(async () => 
                await File.ReadAllBytesAsync(path, _cancellationToken), cancellationToken: _cancellationToken);
            
            // LoadImage resizes the texture to fit the decoded image, so the 2×2 starting size
            // does not matter.
            var texture = new Texture2D(2, 2);
            texture.LoadImage(textureBytes);
            return texture;
        }
        
        // Helper method for finding texture from cache
        private Texture2D GetTexture(string url)
        {
            // Returns null for URLs that failed to load; callers filter these out.
            return _textureCache.TryGetValue(url, out var texture) ? texture : null;
        }
        
        // Helper methods for updating collections
        private void UpdatePresetBackgrounds(string[] urls, Texture2D[] textures)
        {
            // Mismatched lengths leave the list as it was, because pairing by index is only
            // correct when URL i belongs to texture i.
            if (urls.Length != textures.Length)
                return;
                
            _presetBackgrounds.Clear();
            for (int i = 0; i < urls.Length; i++)
            {
                _presetBackgrounds.Add((urls[i], textures[i]));
            }
        }
        
        private void UpdateUploadedBackgrounds(string[] urls, Texture2D[] textures)
        {
            // Same rule as for presets: unequal lengths keep the previous uploaded list.
            if (urls.Length != textures.Length)
                return;
                
            _uploadedBackgrounds.Clear();
            for (int i = 0; i < urls.Length; i++)
            {
                _uploadedBackgrounds.Add((urls[i], textures[i]));
            }
        }

        private void UpdateColorPresets(string[] colors)
        {
            _availableColors.Clear();
            // Null or empty strings are dropped, so SelectColor indexes count only the colors
            // kept.
            _availableColors.AddRange(colors.Where(c => !string.IsNullOrEmpty(c)));
        }
        
        #endregion
    }
}
