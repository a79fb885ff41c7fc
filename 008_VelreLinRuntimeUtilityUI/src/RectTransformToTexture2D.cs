/*
 * Copies the screen pixels under a UI RectTransform into a new Texture2D. CaptureAsync stores the
 * target, and a coroutine waits for end of frame before reading and passing the texture to the
 * callback.
 */
using System;
using System.Collections;
using UnityEngine;

namespace VelreLin.Runtime.Utility.UI {
    public class RectTransformToTexture2D : MonoBehaviour {
        private RectTransform targetRectTransform;

        public void CaptureAsync(RectTransform targetRectTransform, Action<Texture2D> onComplete) {
            this.targetRectTransform = targetRectTransform;
            StartCoroutine(CaptureAtEndOfFrame(onComplete));
        }

        private IEnumerator CaptureAtEndOfFrame(Action<Texture2D> onComplete) {
            // Waiting here lets the frame finish rendering before ReadPixels copies it.
            yield return new WaitForEndOfFrame();
            CaptureRectTransformToTexture(onComplete);
        }

        public Texture2D CaptureRectTransformToTexture(Action<Texture2D> onComplete = null) {
            if (targetRectTransform == null) {
                Debug.LogError("Target RectTransform is not assigned!");
                return null;
            }

            var corners = new Vector3[4];
            // The corners come back bottom-left, top-left, top-right, bottom-right, and their
            // world coordinates are used as screen pixels.
            targetRectTransform.GetWorldCorners(corners);

            // Each coordinate is truncated first, so x values 100.7 and 300.2 give a width of 300
            // - 100 = 200.
            var width = Mathf.Clamp((int)corners[3].x - (int)corners[0].x, 0, Screen.width);
            var height = Mathf.Clamp((int)corners[1].y - (int)corners[0].y, 0, Screen.height);

            var startX = Mathf.Clamp(corners[0].x, 0f, Screen.width);
            var startY = Mathf.Clamp(corners[0].y, 0f, Screen.height);

            var targetTexture = new Texture2D(width, height, TextureFormat.RGB24, false);
            targetTexture.ReadPixels(new Rect(startX, startY, width, height), 0, 0);
            // Apply uploads the copied pixels so the texture can be drawn.
            targetTexture.Apply();

            onComplete?.Invoke(targetTexture);
            return targetTexture;
        }
    }
}
