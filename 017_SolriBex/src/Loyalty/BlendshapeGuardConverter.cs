using Sirenix.OdinInspector;

namespace Loyalty
{
    using UnityEngine;
    using System.IO;
    using System.Collections;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Plays recorded blendshape weights from JSON at a fixed rate, mapping each enum value to a
    /// mesh blendshape.
    /// </summary>
    public class BlendshapeAnimator : SerializedMonoBehaviour
    {
        public Dictionary<BlendShapeARKit, int> mapped;
        public SkinnedMeshRenderer skinnedMeshRenderer; // SkinnedMeshRenderer with blendshapes
        public string prefix = "penguin_bs."; // The name of the blendshape to animate
        public string blendshapeFileName = "blendshape.json"; // JSON file with blendshape data
        public string poseFileName = "pose.json"; // JSON file with pose data
        public int targetFPS = 30; // Target frames per second
        public float scaler = 10f;

        private List<float[]> blendshapeData; // Parsed keyframe data from the JSON
        private int currentFrame = 0;       // Current frame index
        private float frameTime;            // Time per frame based on target FPS

        /// <summary>
        /// A blendshape is found only when the prefix plus the enum name matches exactly; missing
        /// ones are left out and warned about.
        /// </summary>
        void Awake()
        {
            mapped = new ();
            foreach (BlendShapeARKit type in System.Enum.GetValues(typeof(BlendShapeARKit)))
            {
                string blendshapeName = prefix + type.ToString();
                int index = skinnedMeshRenderer.sharedMesh.GetBlendShapeIndex(blendshapeName);

                if (index != -1) mapped[type] = index;
                else Debug.LogWarning($"Blendshape {blendshapeName} not found in SkinnedMeshRenderer.");
            }
        }

        void Start()
        {
            // A targetFPS of zero gives an infinite wait, so the animation would never advance.
            frameTime = 1f / targetFPS; // Calculate time per frame based on FPS
            LoadBlendshapeData();      // Load the blendshape data
            StartCoroutine(AnimateBlendshapes()); // Start animation
        }

        private void LoadBlendshapeData()
        {
            string blendPath = Path.Combine(Application.streamingAssetsPath, blendshapeFileName);
            
            if (File.Exists(blendPath))
            {
                string jsonContent = File.ReadAllText(blendPath);
                
                // Each inner array is one frame, indexed by the enum value, so None uses column 0.
                blendshapeData = JsonConvert.DeserializeObject<List<float[]>>(jsonContent);
            }
            else
            {
                Debug.LogError("Blendshape file not found at " + blendPath);
            }
            
            string posePath = Path.Combine(Application.streamingAssetsPath, poseFileName);
            
            if (File.Exists(posePath))
            {
                string jsonContent = File.ReadAllText(posePath);
                
                // The pose data is only logged and never used for animation.
                var content = JsonConvert.DeserializeObject<PointsContainer>(jsonContent);
                
                foreach (var frame in content.points)
                {
                    foreach (var point in frame)
                    {
                        Debug.Log($"Point: x={point.x}, y={point.y}, z={point.z}"); // Access points by name
                    }
                } 
            }
            else
            {
                Debug.LogError("Blendshape file not found at " + posePath);
            }
        }

        private IEnumerator AnimateBlendshapes()
        {
            while (true)
            {
                // Stays idle when there is no data. The else branch costs one extra tick, so each
                // loop has one empty frame.
                if (blendshapeData != null && currentFrame < blendshapeData.Count)
                {
                    // Get the current frame keyframes
                    var frameKeyframes = blendshapeData[currentFrame];

                    // Iterate through all keyframes in the current frame
                    foreach (var mapping in mapped)
                    {
                        int blendshapeIndex = mapping.Value;

                        // Skip out-of-bounds indices
                        if (ZalroVia.Utilities.OutOfIndex(frameKeyframes.Length, (int)mapping.Key)) continue;

                        // Apply the current keyframe weight (scaled by scaler)
                        float weight = frameKeyframes[(int)mapping.Key] * scaler;
                        skinnedMeshRenderer.SetBlendShapeWeight(blendshapeIndex, weight);
                    }

                    // Move to the next frame
                    currentFrame++;
                }
                else
                {
                    // Loop back to the first frame if at the end
                    currentFrame = 0;
                }

                // Wait for the next frame at the target FPS
                yield return new WaitForSeconds(frameTime);
            }
        }

        /// <summary>
        /// For testig
        /// </summary>
        /// <param name="fps"></param>
        public void SetTargetFPS(int fps)
        {
            // Clamped, so a value of 10 becomes 25 and a frame lasts 0.04 seconds.
            targetFPS = Mathf.Clamp(fps, 25, 60); // Clamp between 25 and 60
            frameTime = 1f / targetFPS;          // Recalculate frame time
        }

        /// <summary>
        /// The order must match the columns in the JSON file, because the cast to int picks the
        /// column.
        /// </summary>
        public enum BlendShapeARKit
        {
            None,
            BrowDownLeft,
            BrowDownRight,
            BrowInnerUp,
            BrowOuterUpLeft,
            BrowOuterUpRight,
            CheekPuff,
            CheekSquentLeft,
            CheekSquentRight,
            EyeBlinkLeft,
            EyeBlinkRight,
            EyeLookDownLeft,
            EyeLookDownRight,
            EyeLookInLeft,
            EyeLookInRight,
            EyeLookOutLeft,
            EyeLookOutRight,
            EyeLookUpLeft,
            EyeLookUpRight,
            EyeSquintLeft,
            EyeSquintRight,
            EyeWideLeft,
            EyeWideRight,
            JawForward,
            JawLeft,
            JawOpen,
            JawRight,
            MouthClose,
            MouthDimpleLeft,
            MouthDimpleRight,
            MouthFrownLeft,
            MouthFrownRight,
            MouthFunnel,
            MouthLeft,
            MouthLowerDownLeft,
            MouthLowerDownRight,
            MouthPressLeft,
            MouthPressRight,
            MouthPucker,
            MouthRight,
            MouthRollLower,
            MouthRollUpper,
            MouthShrugLower,
            MouthShrugUpper,
            MouthSmileLeft,
            MouthSmileRight,
            MouthStretchLeft,
            MouthStretchRight,
            MouthUpperUpLeft,
            MouthUpperUpRight,
            NoseSneerLeft,
            NoseSneerRight,
            TongueOut
        }
    }
    
    /// <summary>
    /// Outer list is frames; inner list is the points in each frame.
    /// </summary>
    public class PointsContainer
    {
        public List<List<Point>> points { get; set; }
    }
}
