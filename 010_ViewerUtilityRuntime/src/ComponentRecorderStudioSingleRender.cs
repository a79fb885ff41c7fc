/*
 * Records an AnimationClip as numbered image files, one pose per LateUpdate. The setters configure
 * the camera, capture rect, fps, size, folder and extension. ProcessRecording then saves the frame
 * rate and camera target, points the camera at a new RenderTexture and activates the object. Each
 * ProcessRenderFrame call poses the clip through OnPlayClipAtTime, skips the first frame, and asks
 * RectTransformToTexture2D to capture the gate rect asynchronously. The capture callback names,
 * encodes and writes the file and counts it. Once the count passes the target, RenderComplete
 * restores the frame rate and target texture, frees the RenderTexture, deactivates the object and
 * calls onComplete.
 */
using System;
using System.Collections;
using System.IO;
using VelreLin.Runtime.Utility.UI;
using UnityEngine;

namespace Viewer.Utility.Runtime
{
    public class ComponentRecorderStudioSingleRender : MonoBehaviour
    {
        
        /// <summary>
        /// Must be assigned before recording, since it is invoked every frame without a null check
        /// with the clip and the time to pose.
        /// </summary>
        public Action<AnimationClip, float> OnPlayClipAtTime;
        
        private RectTransformToTexture2D renderRectToTexture;
        private RectTransform rectRenderGate;
        private  Camera cameraRender;
        
        private int originalFPS;
        private float originalAspect;
        private RenderTexture originalRenderTexture;
        
        private AnimationClip clip;
        private bool isRecording;
        private int totalFrameToRender;
        private int totalFrameRendered;
        private int frameElapsed;
        private Action onComplete;
        private Action<float, Texture> onProgress;
        private Action<string> onError;

        private int fps;
        private int renderWidth;
        private int renderHeight;
        private RenderTexture renderTexture;
        
        private Texture2D texture2D;
        
        private string outputFolder;
        private string outputFileName;
        private string outputFileFormat;

        public void Init()
        {
            // Must run before ProcessRecording, because ProcessRenderFrame captures through this
            // component.
            renderRectToTexture = gameObject.AddComponent<RectTransformToTexture2D>();
        }

        public void SetRenderGate(RectTransform rectRender)
        {
            rectRenderGate = rectRender;
        }

        /// <summary>
        /// Runs each frame while the GameObject is active; ProcessRecording activates it and
        /// RenderComplete deactivates it.
        /// </summary>
        private void LateUpdate()
        {
            ProcessRenderFrame();
        }

        public void SetCameraRender(Camera cameraRender)
        {
            this.cameraRender = cameraRender;
        }
        
        public void SetFPS(int fps)
        {
            this.fps = fps;
        }

        public void SetOutputDimension(Vector2 outputDimension)
        {
            renderWidth = (int) outputDimension.x;
            renderHeight = (int) outputDimension.y;
        }

        public void SetOutputFolder(string outputFolder)
        {
            this.outputFolder = outputFolder;
        }

        public void SetFileExtension(string fileFormat)
        {
            this.outputFileFormat = fileFormat;
        }
        
        public void ProcessRecording(AnimationClip clip, string fileName, Action onComplete, Action<float, Texture> onProgress, Action<string> onError)
        {
            // Saved so that RenderComplete can put the frame rate and camera target back.
            originalFPS = Application.targetFrameRate;
            originalAspect = cameraRender.aspect;
            originalRenderTexture = cameraRender.targetTexture;
            
            // Clip time comes from frameElapsed rather than real time, so output timing does not
            // depend on the frame rate actually reached.
            Application.targetFrameRate = fps;

            this.clip = clip;
            
            frameElapsed = 0;
            totalFrameRendered = 0;
            // The result is truncated, so a 1.5 s clip at 25 fps gives 37.
            totalFrameToRender = (int)(clip.length * fps);
            
            renderTexture = new RenderTexture(renderWidth, renderHeight, 24);
            
            cameraRender.targetTexture = renderTexture;
            cameraRender.aspect = ((float)renderWidth)  / renderHeight;
            
            RenderTexture.active = renderTexture;
            texture2D = new Texture2D(renderWidth, renderHeight, TextureFormat.RGB24, false);
            
            SetCameraViewportToResolution(cameraRender, renderWidth, renderHeight);
            
            outputFileName = fileName;
            // SaveRenderToLocal joins folder and name with no separator, so outputFolder must end
            // with one.
            if (!Directory.Exists(outputFolder))
            {
                Debug.LogWarning("New Directory created: " + outputFolder + ";");
                Directory.CreateDirectory(outputFolder);
            }

            this.onComplete = onComplete;
            this.onProgress = onProgress;
            this.onError = onError;

            isRecording = true;
            
            State(true);
        }

        public void State(bool state)
        {
            gameObject.SetActive(state);
        }

        private void ProcessRenderFrame()
        {
            // The test is strictly greater because the skipped first frame is also counted, so
            // finishing takes totalFrameToRender + 1 increments.
            if (totalFrameRendered > totalFrameToRender)
            {
                RenderComplete();
                return;
            }

            // A 2 s clip at 30 fps gives totalFrameToRender 60, so frameElapsed 30 poses 1.0 s and
            // frameElapsed 60 poses the final 2.0 s.
            float timeAtFrame = frameElapsed == 0 ? 0 : (clip.length * frameElapsed) / totalFrameToRender;

            OnPlayClipAtTime(clip, timeAtFrame);
 
            // The first posed frame is counted but never captured, so saved file numbers start at
            // 1.
            if (totalFrameRendered == 0)
            {
                Debug.LogWarning("First frame ignored: " + clip.name + ";");
                totalFrameRendered++;
                frameElapsed++;
                return;
            }
            
            // totalFrameRendered advances only inside the callback while frameElapsed advances
            // right away, so a slow capture lets the pose run ahead of the saved count, and the
            // file name uses the count at callback time.
            renderRectToTexture.CaptureAsync(rectRenderGate, (capturedTexture) =>
            {
                capturedTexture.name =  OutputFileName(outputFileName, totalFrameRendered);
                SaveRenderToLocal(capturedTexture, outputFolder, capturedTexture.name, outputFileFormat);
                totalFrameRendered++;
                onProgress?.Invoke(totalFrameRendered, capturedTexture);
            });
            
            frameElapsed++;
        }

        private IEnumerator CaptureFrame()
        {
            yield return new WaitForEndOfFrame();
            
            RenderAndSaveFrameToLocal();
            totalFrameRendered ++;
        }
        
        private void RenderAndSaveFrameToLocal()
        {
            // Render draws into the RenderTexture assigned in ProcessRecording, and ReadPixels
            // reads it back because that texture was also made active there.
            cameraRender.Render();

            texture2D.name = OutputFileName(outputFileName, totalFrameRendered);
            
            texture2D.ReadPixels(new Rect(0, 0, renderWidth, renderHeight), 0, 0);
            texture2D.Apply();
            
            SaveRenderToLocal(texture2D, outputFolder, texture2D.name, outputFileFormat);

            onProgress?.Invoke(totalFrameRendered, texture2D);
        }
        
        private void RenderComplete()
        {
            isRecording = false;

            Application.targetFrameRate = originalFPS;
            cameraRender.targetTexture = originalRenderTexture;
            RenderTexture.active = null;
            DestroyImmediate(renderTexture);

            State(false);

            onComplete?.Invoke();
        }

        private void SaveRenderToLocal(Texture2D texture2D, string directory, string fileName, string extension)
        {
            byte[] bytes;
            // Unknown extensions are encoded as PNG but still written under the requested
            // extension; JPEG uses quality 75.
            switch (extension)
            {
                case "png":
                    bytes = texture2D.EncodeToPNG();
                    break;
                case "jpeg":
                case "jpg":
                    bytes = texture2D.EncodeToJPG(75);
                    break;
                default:
                    Debug.LogWarning("Unsupported format " + extension + ", defaulting to PNG");
                    bytes = texture2D.EncodeToPNG();
                    break;
            }

            File.WriteAllBytes(directory + fileName + "." + extension, bytes);
        }
        
        private string OutputFileName(string baseName, int frame)
        {
            return baseName + "-" + frame;
        }
        
        private void SetCameraViewportToResolution(Camera camera, int width, int height)
        {
            // The viewport is fitted to the render aspect using ratio = screen aspect / render
            // aspect; a 1920x1080 screen with a 1080x1080 render gives ratio 1.778, width 0.5625
            // and x 0.21875, a centred pillarbox.
            float aspectRender = (float)width / height;
            float aspectScreen = (float)Screen.width / Screen.height;

            float scalingRatio = aspectScreen / aspectRender;

            Rect viewport = cameraRender.rect;

            // When the render is wider than the screen, the viewport becomes the full-width top
            // half whatever the exact ratio.
            if (scalingRatio < 1)
            {
                viewport.width = 1;
                viewport.height = 0.5f;
                viewport.x = 0;
                viewport.y = 0.5f;
                cameraRender.rect = viewport;
                return;
            }

            float scaledWidth = 1 / scalingRatio;

            viewport.width = scaledWidth;
            viewport.height = 1;
            viewport.x = (1 - scaledWidth) / 2;
            viewport.y = 0;
            cameraRender.rect = viewport;
        }
        
        private void DebugLog(string log)
        {
            Debug.Log("["+Time.frameCount+"] ComponentRecorderStudioSingleRender ========== "+ log + " ==========" );
        }
    }
}
