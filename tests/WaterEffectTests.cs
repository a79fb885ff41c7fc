using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;
using VelreLin.Shader.SplineWaterEffect;
using Xunit;

namespace Program.Tests
{
    public class WaterEffectTests : EngineTest
    {
        private static void SetField(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>A closed loop of radius 5 around the world origin, from four Bezier knots.</summary>
        private static Spline Circle(float r)
        {
            const float k = 0.5522848f;
            var spline = new Spline { Closed = true };
            spline.Add(new BezierKnot(new float3(r, 0, 0), new float3(0, 0, -k * r), new float3(0, 0, k * r)));
            spline.Add(new BezierKnot(new float3(0, 0, r), new float3(k * r, 0, 0), new float3(-k * r, 0, 0)));
            spline.Add(new BezierKnot(new float3(-r, 0, 0), new float3(0, 0, k * r), new float3(0, 0, -k * r)));
            spline.Add(new BezierKnot(new float3(0, 0, -r), new float3(-k * r, 0, 0), new float3(k * r, 0, 0)));
            return spline;
        }

        [Fact]
        public void Start_PlacesTheBonesOnTheSpline_AndAutoSlideMovesThemAlongIt()
        {
            // The deformer prefab: an asset outside the live scene (under an inactive holder).
            var assets = new GameObject("Assets");
            assets.SetActive(false);
            var prefab = new GameObject("WaterDeformer");
            prefab.transform.SetParent(assets.transform);
            var deformer = prefab.AddComponent<SplineSkinnedMeshDeformer>();
            var mesh = new GameObject("WaterMesh");
            mesh.transform.SetParent(prefab.transform);
            var smr = mesh.AddComponent<SkinnedMeshRenderer>();
            var bones = new List<Transform>();
            Transform parent = prefab.transform;
            for (int i = 0; i < 5; i++)
            {
                var bone = new GameObject("Bone" + i).transform;
                bone.SetParent(parent);
                bones.Add(bone);
                parent = bone;
            }
            smr.bones = bones.ToArray();
            smr.rootBone = bones[0];
            SetField(deformer, "rootBone", bones[0]);

            // The scene: the controller, and a child holding the spline and its SplineController.
            var water = new GameObject("WaterEffect");
            var controller = water.AddComponent<WaterEffectController>();
            SetField(controller, "autoSlide", true);
            SetField(controller, "slideSpeed", 100f);
            var splineObject = new GameObject("Spline");
            splineObject.transform.SetParent(water.transform);
            splineObject.AddComponent<SplineContainer>().Spline = Circle(5f);
            var splineController = splineObject.AddComponent<SplineController>();
            SetField(splineController, "meshDeformerPrefab", prefab.transform);

            EngineHost.RunFrames(2);
            var instance = splineController.SplineMeshDeformer;
            Assert.NotNull(instance);
            var placed = instance.GetComponentInChildren<SkinnedMeshRenderer>().bones;
            Assert.Equal(5, placed.Length);
            Assert.DoesNotContain(placed, b => bones.Contains(b));
            float Angle(Transform b) => Mathf.Atan2(b.position.z, b.position.x) * Mathf.Rad2Deg;
            foreach (var b in placed)
            {
                Assert.InRange(new Vector2(b.position.x, b.position.z).magnitude, 4.99f, 5.01f);
                Assert.InRange(b.position.y, -0.001f, 0.001f);
            }
            // length 200 spaces the bones 0.4 apart along the loop.
            Assert.InRange(Vector3.Distance(placed[0].position, placed[1].position), 0.39f, 0.41f);

            float before = Angle(placed[0]);
            EngineHost.RunFrames(10);
            // 100 units a second of the 0..1000 range over the loop's length (about 31.4): 10 frames of 0.02 s move 0.2 × 31.4 / 100 ≈ 0.63.
            float moved = Mathf.DeltaAngle(before, Angle(placed[0])) * Mathf.Deg2Rad * 5f;
            Assert.InRange(moved, 0.55f, 0.70f);
            foreach (var b in placed) Assert.InRange(new Vector2(b.position.x, b.position.z).magnitude, 4.99f, 5.01f);
        }
    }
}
