using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VelreLin.Runtime.Utility.UI;
using VelreLin.Shader.EyeFireEffect;
using VelreLin.Shader.RandomTransparency;
using VelreLin.Shader.Sandbox;
using VelreLin.Utility.Live2D;
using Xunit;
using static Program.Tests.UiKit;

namespace Program.Tests
{
    /// <summary>The small components of 007, 009, 012, 016 and 018 on scene objects, their inspector fields set as a scene sets them.</summary>
    public class LibraryComponentTests : EngineTest
    {
        [Fact]
        public void Live2DRenderTexture_ReachesTheMaterialOfTheTaggedRenderer()
        {
            var shared = new Material(Shader.Find("Character/Toon"));
            var body = new GameObject("Body") { tag = "l2d-cam" };
            var renderer = body.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = shared;
            var camera = new GameObject("Live2DCamera").AddComponent<Camera>();
            camera.gameObject.AddComponent<Live2D_RT_Manager>();

            var rt = camera.targetTexture;
            Assert.NotNull(rt);
            Assert.Equal((1280, 1280), (rt.width, rt.height));
            Assert.Same(rt, renderer.material.GetTexture("_Add_Live_Render_Texture"));
            Assert.Null(shared.GetTexture("_Add_Live_Render_Texture"));
        }

        [Fact]
        public void SandboxDebugger_ToggleSwitchesTheTexturedRim()
        {
            var shared = new Material(Shader.Find("Character/Toon"));
            shared.SetFloat("_UseTexturedRim", 1f);
            var smr = new GameObject("Character").AddComponent<SkinnedMeshRenderer>();
            smr.sharedMaterial = shared;
            var toggle = Node<Toggle>("TexturedRim");
            var debugger = new GameObject("Sandbox").AddComponent<RuntimeSandboxDebbuger>();
            debugger.targetSMR = smr;
            debugger.toggle = toggle;
            EngineHost.RunFrames(1);
            Assert.True(toggle.isOn);

            Click(toggle);
            Assert.Equal(0f, smr.material.GetFloat("_UseTexturedRim"));
            Assert.False(smr.material.IsKeywordEnabled("USE_TEXTURED_RIM"));
            Click(toggle);
            Assert.Equal(1f, smr.material.GetFloat("_UseTexturedRim"));
            Assert.True(smr.material.IsKeywordEnabled("USE_TEXTURED_RIM"));
            Assert.False(shared.IsKeywordEnabled("USE_TEXTURED_RIM"));
        }

        [Fact]
        public void TransparencyFlicker_HidesTheHologramMaterialForItsOffTime_AndLeavesTheOthers()
        {
            var renderer = new GameObject("Screen").AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { new Material(Shader.Find("Shader Graphs/HologramScreen_SpriteSheetAnim")), new Material(Shader.Find("Standard")) };
            foreach (var m in renderer.sharedMaterials) m.SetFloat("_Transparency", 1f);
            var flicker = renderer.gameObject.AddComponent<RandomMaterialTransparencyFlicker>();
            Wire(flicker, "targetRenderer", renderer);
            float Hologram() => renderer.sharedMaterials[0].GetFloat("_Transparency");

            // Off for 0.1 to 0.5 s (5 to 25 frames of 0.02 s), then shown again.
            EngineHost.RunFrames(4);
            Assert.Equal(0f, Hologram());
            Assert.True(EngineHost.RunUntil(() => Hologram() == 1f, 24));
            Assert.Equal(1f, renderer.sharedMaterials[1].GetFloat("_Transparency"));
        }

        [Fact]
        public void FireShader_StrengthFollowsTheMainCameraYaw()
        {
            var material = new Material(Shader.Find("Character/EyeFire"));
            var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            var fire = new GameObject("EyeFire").AddComponent<FireShaderController>();
            Wire(fire, "fireMaterial", material);
            float StrengthAt(float yaw)
            {
                camera.transform.eulerAngles = new Vector3(0, yaw, 0);
                EngineHost.RunFrames(8);
                return material.GetFloat("_FireAngleMaskStrenght");
            }

            // Full ahead, fading out to 35°, none to 60°, back in up to 75°, either side.
            Assert.InRange(StrengthAt(17.5f), 0.49f, 0.51f);
            Assert.InRange(StrengthAt(300f), -0.01f, 0.01f);
            Assert.InRange(StrengthAt(67.5f), 0.49f, 0.51f);
            Assert.InRange(StrengthAt(180f), 0.99f, 1.01f);
        }

        [Fact]
        public void OpenUrlButton_OpensItsUrl()
        {
            var button = Node<Button>("BtnWebsite");
            var opener = button.gameObject.AddComponent<UIBtnOpenUrl>();
            Wire(opener, "url", "https://example.org/help");
            Persist(button.onClick, opener, nameof(UIBtnOpenUrl.BtnPressed));

            Click(button);

            Assert.Equal("https://example.org/help", Application.OpenedUrls.Last());
        }
    }
}
