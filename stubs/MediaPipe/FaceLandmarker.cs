// Stand-in for the MediaPipe Unity plugin's face landmarker: the result type and the sample's runner; no camera is read, so nothing is detected unless a caller raises onFaceLandmarkerResult.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mediapipe.Tasks.Components.Containers
{
    /// <summary>One scored label, e.g. a face blendshape and its weight in 0..1.</summary>
    [Serializable]
    public struct Category
    {
        public float score;
        public string categoryName;
    }

    /// <summary>The scored labels of one detected face.</summary>
    [Serializable]
    public struct Classifications
    {
        public List<Category> categories;
    }
}

namespace Mediapipe.Tasks.Vision.FaceLandmarker
{
    using Mediapipe.Tasks.Components.Containers;

    /// <summary>What the landmarker found in one image: the blendshape scores of each face.</summary>
    public struct FaceLandmarkerResult
    {
        public List<Classifications> faceBlendshapes;
    }
}

namespace Mediapipe.Unity.Sample.FaceLandmarkDetection
{
    using Mediapipe.Tasks.Vision.FaceLandmarker;

    /// <summary>
    /// Runs the face landmarker on the image source and hands each result to its listeners. The
    /// stand-in has no camera, so results come only from whoever invokes onFaceLandmarkerResult.
    /// </summary>
    public class FaceLandmarkerRunner : MonoBehaviour
    {
        public Action<FaceLandmarkerResult> onFaceLandmarkerResult;
    }
}
