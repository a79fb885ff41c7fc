/*
 * Lets the user pick one image in the native open-file dialog, decodes the file into a texture and
 * passes the texture and its path to the caller's callback. Cancelling the dialog or a failed
 * decode only logs, and the callback is not called.
 */
using System.IO;
using SolriBex.Utilities.Logging;
using UnityEngine;
using SFB; // Für StandaloneFileBrowser

namespace SolriBex.Shared
{
    public static class FileBrowser
    {
        public static void BrowseImage(System.Action<Texture2D, string> processCallback)
        {
            var extensions = new[]
            {
                new ExtensionFilter("Image Files", "png", "jpg", "jpeg"),
                new ExtensionFilter("All Files", "*")
            };

            var paths = StandaloneFileBrowser.OpenFilePanel("Select an Image", "", extensions, false);

            // With no selection, the path array is empty or its first entry is empty, and only a
            // warning is logged.
            if (paths.Length > 0 && !string.IsNullOrEmpty(paths[0]))
            {
                UnityEngine.Debug.Log($"Selected file: {paths[0]}");
                ProcessImage(paths[0],processCallback);
            }
            else
            {
                UnityEngine.Debug.LogWarning("No file selected.");
            }
        }

        private static void ProcessImage(string filePath, System.Action<Texture2D, string> processCallback)
        {
            // A read error throws here and propagates to BrowseImage's caller.
            var fileData = File.ReadAllBytes(filePath);
            // LoadImage resizes the texture to the decoded image, so the 2x2 size is only a
            // starting value.
            var texture = new Texture2D(2, 2); // Platzhaltergröße

            if (texture.LoadImage(fileData))
            {
                UnityEngine.Debug.Log("Image successfully loaded.");
                processCallback?.Invoke(texture, filePath);
            }
            else
            {
                UnityEngine.Debug.LogError("Failed to load image.");
            }
        }
    }
}
