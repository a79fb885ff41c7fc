using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Loyalty;
using SolriBex.Art.Butterfly;
using SolriBex.DataManagement.Enum;
using SolriBex.DemoScene;
using SolriBex.Dojo;
using SolriBex.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;
using static Program.Tests.UiKit;

namespace Program.Tests
{
    /// <summary>The small components that dress a scene or try one thing: butterflies, a static asset, a full-screen quad, PCM audio, lip-sync state, a renderer copy, and the trait-to-prefab matcher.</summary>
    public class SceneExtrasTests : EngineTest
    {
        [Fact]
        public void Butterflies_SpawnInTheShell_AndOrbitTheCentre()
        {
            var prefab = new GameObject("Butterfly");
            prefab.SetActive(false);
            Wire(prefab.AddComponent<ButterflyObject>(), "animator", prefab.AddComponent<Animator>());
            var swarm = new GameObject("Swarm");
            swarm.SetActive(false);
            var controller = swarm.AddComponent<ButterflyController>();
            Wire(controller, "butterflyPrefab", EngineHost.Prefab(prefab));
            Wire(controller, "spawnRadius", 2f);
            Wire(controller, "spawnThickness", 0.5f);
            Wire(controller, "spawnCount", 5);
            Wire(controller, "minSpeed", 90f);
            swarm.SetActive(true);

            var butterflies = swarm.GetComponentsInChildren<ButterflyObject>();
            Assert.Equal(5, butterflies.Length);
            var before = butterflies.Select(b => b.transform.position).ToArray();
            Assert.All(before, p => Assert.InRange(p.magnitude, 1f, 2f));
            EngineHost.RunFrames(50);
            for (int i = 0; i < butterflies.Length; i++)
            {
                var p = butterflies[i].transform.position;
                Assert.Equal(before[i].y, p.y, 3);
                Assert.Equal(new Vector2(before[i].x, before[i].z).magnitude, new Vector2(p.x, p.z).magnitude, 3);
                Assert.NotEqual(before[i], p);
            }
        }

        [Fact]
        public void StaticAsset_GoesUnderTheBoneOfItsName_AndTheQuadFillsTheView()
        {
            var character = new GameObject("Character");
            var hand = new GameObject("hand_r");
            hand.transform.SetParent(new GameObject("arm_r").transform);
            hand.transform.parent.SetParent(character.transform);
            var asset = new GameObject("hand_r");
            asset.transform.position = new Vector3(5, 5, 5);
            var demo = new GameObject("Demo");
            demo.SetActive(false);
            var component = demo.AddComponent<StaticAssetDemo>();
            Wire(component, "goCharacter", character);
            Wire(component, "goAsset", asset);
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            camera.fieldOfView = 60;
            var quad = new GameObject("Quad").AddComponent<FitToScreen>();
            demo.SetActive(true);
            EngineHost.Frame();

            Assert.Same(hand.transform, asset.transform.parent);
            Assert.Equal(hand.transform.position, asset.transform.position);
            float height = 2 * Mathf.Tan(30 * Mathf.Deg2Rad) * 10;
            Assert.Equal(height, quad.transform.localScale.y, 3);
            Assert.Equal(height * Screen.width / Screen.height, quad.transform.localScale.x, 3);
            Assert.Equal(new Vector3(0, 0, 10), quad.transform.position);
        }

        [Fact]
        public void PreserveAspectImage_FitsAFourByThreeImageInsideAWideScreen()
        {
            var image = new GameObject("Background").AddComponent<UnityEngine.UI.Image>();
            image.sprite = Sprite.Create(new Texture2D(400, 300), new Rect(0, 0, 400, 300), Vector2.one / 2);
            image.gameObject.AddComponent<PreserveAspectImage>();
            EngineHost.RunFrames(1);
            Assert.Equal(new Vector2(1440, 1080), image.rectTransform.sizeDelta);
        }

        [Fact]
        public void AdjustPosition_WithAPerspectiveCamera_MovesTheObjectByAShareOfTheViewWidthAtItsDepth()
        {
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            camera.fieldOfView = 60;
            camera.transform.position = new Vector3(0, 0, -10);
            var target = new GameObject("Target").transform;
            target.position = new Vector3(3, 1, 0);
            var adjust = new GameObject("Adjust").AddComponent<Loyalty.AdjustPosition>();
            adjust.objectToMove = target;
            EngineHost.RunFrames(1);
            Assert.Equal(10 * Mathf.Tan(30 * Mathf.Deg2Rad) * camera.aspect * 0.05f, target.position.x, 4);
            Assert.Equal(new Vector2(1, 0), new Vector2(target.position.y, target.position.z));
        }

        [Fact]
        public void AttachToBlendshapedVertex_PutsTheTargetOnTheVertexWithItsBlendShapeOnce()
        {
            var mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up } };
            mesh.AddBlendShapeFrame("smile", 100, new[] { Vector3.zero, Vector3.zero, Vector3.forward }, null, null);
            var face = new GameObject("Face").AddComponent<SkinnedMeshRenderer>();
            face.sharedMesh = mesh;
            face.SetBlendShapeWeight(0, 50);
            var attach = face.gameObject.AddComponent<AttachToBlendshapedVertex>();
            attach.skinnedMeshRenderer = face;
            attach.vertexIndex = 2;
            attach.targetObject = new GameObject("Earring").transform;
            EngineHost.RunFrames(1);
            Assert.Equal(new Vector3(0, 1, 0.5f), attach.targetObject.position);
        }

        [Fact]
        public void PcmAudio_LipSyncState_AndRendererCopy()
        {
            var pcm = Convert.ToBase64String(new short[] { 0, 16384, -32768, 8192 }.SelectMany(BitConverter.GetBytes).ToArray());
            var clip = AudioUtilities.CreateAudioClipFromPCMBase64(pcm, 4, 1, true);
            var samples = new float[4];
            clip.GetData(samples, 0);
            Assert.Equal(new[] { 0f, 0.5f, -1f, 0.25f }, samples);
            Assert.Equal(1f, clip.length);

            var state = new GameObject("State").AddComponent<TestingLipsync>();
            state.blendshapeState = Node<TextMeshProUGUI>("BlendshapeState");
            EngineHost.Frame();
            Assert.Equal("", state.blendshapeState.text ?? "");
            new GameObject("LipSync").AddComponent<uLipSync.uLipSyncBlendShape>();
            var face = new GameObject("Face").AddComponent<CharacterBlendshape>();
            face.ForceZeroCurrent();
            EngineHost.Frame();
            Assert.Equal("Force Enabled", state.blendshapeState.text);

            var active = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
            GraphicsSettings.defaultRenderPipeline = active;
            var character = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
            character.shadowDistance = 12;
            var copier = new GameObject("Renderer").AddComponent<TestingChangeRenderer>();
            copier.characterPipelineAsset = character;
            copier.TryCopy(character);
            Assert.Equal(12, active.shadowDistance);
        }

        [Fact]
        public void TraitMatcher_FindsEachTraitsPrefab_AndSkipsConflictsAndVariants()
        {
            var streaming = Path.Combine(Application.streamingAssetsPath, "az");
            Directory.CreateDirectory(streaming);
            File.WriteAllText(Path.Combine(streaming, "traits.json"), "[{\"type\":\"skin\",\"traits\":[\"Human\"]},{\"type\":\"hair\",\"traits\":[\"Pink_Hairband\",\"Black_Spiky\"]}]");
            var prefabs = Path.Combine(Root, "Prefabs");
            foreach (var file in new[] { "default/Human/az_human.prefab", "hair/Pink/hairband_pink_v2.prefab", "hair/Pink/hairband_pink_conflict.prefab", "hair/Spiky/black_spiky.prefab", "hair/Spiky/variant/black_spiky_long.prefab" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(prefabs, file)));
                File.WriteAllText(Path.Combine(prefabs, file), "");
            }
            var found = new List<string>();
            Application.LogCallback listen = (text, stack, type) => { if (text.StartsWith("Found '")) found.Add(text); };
            Application.logMessageReceived += listen;
            try
            {
                var tools = new GameObject("Tools");
                var automator = tools.AddComponent<AddressableAutomator>();
                automator.targetDirectory = prefabs;
                automator.configs = Start.Content.Configurations().ToList();
                var getter = tools.AddComponent<IPFSGetter>();
                getter.collection = NFTGroup.AZ;
                getter.automator = automator;
                getter.TryLoadTraits();
                EngineHost.RunFrames(2);
            }
            finally { Application.logMessageReceived -= listen; }

            Assert.Equal(3, found.Count);
            Assert.Contains(found, f => f.StartsWith("Found 'Black_Spiky' for type 'hair'") && f.Contains("black_spiky_long.prefab"));
            Assert.Contains(found, f => f.StartsWith("Found 'Human' for type 'default'") && f.Contains("az_human.prefab"));
            Assert.Contains(found, f => f.StartsWith("Found 'Pink_Hairband' for type 'hair'") && f.Contains("hairband_pink_v2.prefab"));
        }
    }
}
