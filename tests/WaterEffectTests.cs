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

        private static SplineContainer CircleContainer()
        {
            var container = new GameObject("Spline").AddComponent<SplineContainer>();
            container.Spline = Circle(5f);
            return container;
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

        [Fact]
        public void MeshDeformer_Init_PutsTheVerticesOnTheSpline_AndSlideOffsetMovesThemAlongIt()
        {
            var container = CircleContainer();
            var go = new GameObject("WaterMesh");
            var filter = go.AddComponent<MeshFilter>();
            filter.sharedMesh = new Mesh { vertices = new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 1) } };
            // The deform shader asset's kernel, in C#: each vertex goes to the spline sample that its place along the mesh picks,
            // scaled by lengthScale and moved on by slideOffset (a distance along the spline).
            var shader = new ComputeShader();
            shader.Kernel = (kernel, get) =>
            {
                var input = new Vector3[2];
                ((ComputeBuffer)get("inputVertices")).GetData(input);
                var samples = new Vector4[(int)get("splineSamples")];
                ((ComputeBuffer)get("splineData")).GetData(samples);
                float minZ = (float)get("meshMinZ"), maxZ = (float)get("meshMaxZ"), slide = (float)get("slideOffset") / (float)get("splineLength");
                var output = input.Select(v => (Vector3)samples[Mathf.RoundToInt(((v.z - minZ) / (maxZ - minZ) * (float)get("lengthScale") + slide) % 1f * (samples.Length - 1))]).ToArray();
                ((ComputeBuffer)get("outputVertices")).SetData(output);
            };
#pragma warning disable CS0612 // SplineMeshDeformer is marked obsolete, and still runs as it did.
            var deformer = go.AddComponent<SplineMeshDeformer>();
#pragma warning restore CS0612
            SetField(deformer, "meshFilter", filter);
            SetField(deformer, "deformShader", shader);
            SetField(deformer, "precisionValue", 101);
            deformer.Length = 500;
            deformer.Init(container, 1);

            EngineHost.RunFrames(4);
            Assert.All(filter.mesh.vertices, v => Assert.InRange(new Vector2(v.x, v.z).magnitude, 4.99f, 5.01f));

            // The second stream starts 10 further on: 240 more makes a quarter of the loop, and the half-length mesh spans half of it.
            deformer.SlideOffset = 240;
            EngineHost.RunFrames(4);
            Assert.True(Vector3.Distance(new Vector3(0, 0, 5), filter.mesh.vertices[0]) < 0.01f);
            Assert.True(Vector3.Distance(new Vector3(0, 0, -5), filter.mesh.vertices[1]) < 0.01f);
        }

        [Fact]
        public void Deformation_Init_PushesTheKnotNearABoneAway_AndEasesItBackWhenTheBoneLeaves()
        {
            var container = CircleContainer();
            var deformation = container.gameObject.AddComponent<SplineDeformation>();
            SetField(deformation, "splineContainer", container);
            var root = new GameObject("Skeleton").transform;
            var bone = new GameObject("Hand").transform;
            bone.SetParent(root);
            bone.position = new Vector3(4.9f, 0, 0);
            deformation.Init(root);

            EngineHost.RunFrames(1);
            // Strength 1 over radius 0.2: a bone 0.1 inside pushes the knot 0.5 outward; the other knots stay.
            Assert.True(math.distance(new float3(5.5f, 0, 0), container.Spline[0].Position) < 0.001f);
            Assert.True(math.distance(new float3(0, 0, 5), container.Spline[1].Position) < 0.001f);

            bone.position = new Vector3(0, 10, 0);
            EngineHost.RunFrames(300);
            Assert.True(math.distance(new float3(5, 0, 0), container.Spline[0].Position) < 0.01f);
        }

        [Fact]
        public void ParticuleFollower_Init_EmitsAlongItsStretchOfTheSpline_AndSlideOffsetMovesIt()
        {
            var container = CircleContainer();
            var go = new GameObject("Droplets");
            var particles = go.AddComponent<ParticleSystem>();
            var follower = go.AddComponent<SplineParticuleFollower>();
            SetField(follower, "randomnessRange", Vector3.zero);
            SetField(follower, "particlesPerSecond", 100);
            follower.Init(container, 1);

            float[] Angles(int from)
            {
                var all = new ParticleSystem.Particle[particles.particleCount];
                particles.GetParticles(all);
                Assert.All(all, p => Assert.InRange(new Vector2(p.position.x, p.position.z).magnitude, 4.99f, 5.01f));
                return all.Skip(from).Select(p => Mathf.Repeat(Mathf.Atan2(p.position.z, p.position.x) * Mathf.Rad2Deg, 360f)).ToArray();
            }

            EngineHost.RunFrames(10);
            // The second stream's stretch: 10 to 210 of the loop's 1000, so 3.6° to 75.6° around it.
            var first = Angles(0);
            Assert.NotEmpty(first);
            Assert.All(first, a => Assert.InRange(a, 3.5f, 75.7f));

            follower.SlideOffset = 490;
            int before = particles.particleCount;
            EngineHost.RunFrames(10);
            var moved = Angles(before);
            Assert.NotEmpty(moved);
            Assert.All(moved, a => Assert.InRange(a, 179.9f, 252.1f));
        }
    }
}
