using System.Collections.Generic;
using System.IO;
using System.Linq;
using Live2D.Cubism.Core;
using Loyalty;
using Mediapipe.Tasks.Components.Containers;
using Mediapipe.Tasks.Vision.FaceLandmarker;
using Mediapipe.Unity.Sample.FaceLandmarkDetection;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using static Program.Tests.UiKit;

namespace Program.Tests
{
    /// <summary>What moves a face by itself: the Live2D face (parts, lip-sync, syncing), face tracking and the blendshape replay.</summary>
    public class FaceDriverTests : EngineTest
    {
        static CubismModel Model(string name, Transform parent, params string[] parameters)
        {
            var model = new GameObject(name).AddComponent<CubismModel>();
            if (parent != null) model.transform.SetParent(parent, false);
            foreach (var id in parameters) new GameObject(id).AddComponent<CubismParameter>().transform.SetParent(model.transform, false);
            return model;
        }

        static GameObject Part(string name, params string[] parameters)
        {
            var model = Model(name, null, parameters);
            model.gameObject.SetActive(false);
            return EngineHost.Prefab(model.gameObject);
        }

        const string MotionSync = "{\"Version\":1,\"Settings\":[{\"Id\":\"s\",\"Mappings\":[{\"Type\":\"Shape\",\"Id\":\"A\",\"Targets\":[{\"Id\":\"ParamMouthOpenY\",\"Value\":1.0},{\"Id\":\"ParamMouthForm\",\"Value\":0.4}]}]}]}";

        [Fact]
        public void Live2DFace_BuildsItsParts_AndLipSyncMovesTheMainModelAndTheMouthPart()
        {
            var face = new GameObject("Face");
            face.SetActive(false);
            var main = Model("MainModel", face.transform, "ParamAngleX", "ParamEyeLOpen", "ParamMouthForm", "ParamMouthOpenY", "ParamBodyAngleX");
            var lipSync = new GameObject("LipSync").AddComponent<uLipSync.uLipSync>();
            var controller = face.AddComponent<CubismLipsyncController>();
            Wire(controller, "_isLipsyncOn", true);
            Wire(controller, "_cubismModel", main);
            Wire(controller, "_uLipSync", lipSync);
            Wire(controller, "_jsonAsset", new TextAsset(MotionSync));
            var syncer = face.AddComponent<CubismModelSyncer>();
            Wire(syncer, "_lipsyncController", controller);
            var builder = face.AddComponent<FaceTraitsBuilder>();
            Wire(builder, "_syncer", syncer);
            Wire(builder, "parent", new GameObject("Traits").transform);
            Wire(builder, "eyeTraits", new[] { Part("Eyes", "ParamEyeLOpen") });
            Wire(builder, "cheekTraits", new[] { Part("Cheeks", "ParamCheek") });
            Wire(builder, "mouthTraits", new[] { Part("Mouth", "ParamMouthOpenY", "ParamMouthForm") });
            Wire(builder, "noseTraits", new[] { Part("Nose", "ParamAngleX") });
            face.SetActive(true);
            EngineHost.RunFrames(2);

            var traits = Start.SceneKit.Find("Traits").GetComponentsInChildren<CubismModel>();
            Assert.Equal(new[] { "Eyes(Clone)", "Cheeks(Clone)", "Mouth(Clone)", "Nose(Clone)" }, traits.Select(t => t.name));
            lipSync.onLipSyncUpdate.Invoke(new uLipSync.LipSyncInfo { volume = 1, phonemeRatios = new Dictionary<string, float> { { "A", 0.5f } } });
            EngineHost.RunFrames(2);
            Assert.Equal(0.5f, main.Parameters.FindById("ParamMouthOpenY").Value, 3);
            var mouth = traits[2].Parameters;
            Assert.Equal(0.5f, mouth.FindById("ParamMouthOpenY").Value, 3);
            Assert.Equal(0.2f, mouth.FindById("ParamMouthForm").Value, 3);
        }

        static SkinnedMeshRenderer Mesh(params string[] shapes)
        {
            var mesh = new Mesh();
            foreach (var s in shapes) mesh.AddBlendShapeFrame(s, 100, new Vector3[0], new Vector3[0], new Vector3[0]);
            var renderer = new GameObject("Face").AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = mesh;
            return renderer;
        }

        [Fact]
        public void FaceTracking_HoldsStillWithoutDetection_ThenFollowsTheScores()
        {
            var runner = new GameObject("FaceLandmarker").AddComponent<FaceLandmarkerRunner>();
            var mesh = Mesh("eyeBlinkLeft", "jawOpen");
            var tracking = mesh.gameObject.AddComponent<BlendshapeForFaceTracking>();
            tracking.mesh = mesh;
            tracking.readyToTrack = true;
            tracking.blendshapeForTracking = new[] { new BlendshapeForTrackingData { blendshapeName = "jawOpen", blendshapeIndex = 1, WeightMultiplier = 100, maxWeight = 100 } };
            EngineHost.RunFrames(30);
            Assert.Equal(0, mesh.GetBlendShapeWeight(1));

            void Detect(float score) => runner.onFaceLandmarkerResult(new FaceLandmarkerResult { faceBlendshapes = new List<Classifications> { new Classifications { categories = new List<Category> { new Category { score = score, categoryName = "jawOpen" } } } } });
            Detect(0.3f);
            EngineHost.RunFrames(60);
            Assert.InRange(mesh.GetBlendShapeWeight(1), 29f, 30f);
            Detect(0.7f);
            EngineHost.RunFrames(60);
            Assert.InRange(mesh.GetBlendShapeWeight(1), 99f, 100f);
        }

        [Fact]
        public void BlendshapeAnimator_ReplaysTheRecordedWeights()
        {
            var jaw = (int)BlendshapeAnimator.BlendShapeARKit.JawOpen;
            var frames = new[] { 0.5f, 1f }.Select(w => { var f = new float[jaw + 1]; f[jaw] = w; return f; });
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "blendshape.json"), JsonConvert.SerializeObject(frames));
            var mesh = Mesh("penguin_bs.EyeBlinkLeft", "penguin_bs.JawOpen");
            mesh.gameObject.SetActive(false);
            mesh.gameObject.AddComponent<BlendshapeAnimator>().skinnedMeshRenderer = mesh;
            mesh.gameObject.SetActive(true);
            EngineHost.RunFrames(1);
            Assert.Equal(5f, mesh.GetBlendShapeWeight(1));
            EngineHost.RunFrames(2);
            Assert.Equal(10f, mesh.GetBlendShapeWeight(1));
        }
    }
}
