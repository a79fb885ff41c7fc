// Stand-in for the Unity engine's renderers and meshes (Renderer, MeshRenderer, SkinnedMeshRenderer, Mesh, MeshFilter): they keep their data and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        private Material[] mats = new Material[0];
        private bool[] owned = new bool[0];

        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;

        /// <summary>The renderer's own copy of the first material: made from the shared one on first use, as the engine does.</summary>
        public Material material
        {
            get
            {
                if (mats.Length == 0 || mats[0] == null) return null;
                Own(0);
                return mats[0];
            }
            set
            {
                if (mats.Length == 0) { mats = new Material[1]; owned = new bool[1]; }
                mats[0] = value;
                owned[0] = true;
            }
        }

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set
            {
                if (mats.Length == 0) { mats = new Material[1]; owned = new bool[1]; }
                mats[0] = value;
                owned[0] = false;
            }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < mats.Length; i++) if (mats[i] != null) Own(i);
                return (Material[])mats.Clone();
            }
            set
            {
                mats = (Material[])(value ?? new Material[0]).Clone();
                owned = Enumerable.Repeat(true, mats.Length).ToArray();
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])mats.Clone();
            set
            {
                mats = (Material[])(value ?? new Material[0]).Clone();
                owned = new bool[mats.Length];
            }
        }

        private void Own(int i)
        {
            if (owned.Length != mats.Length) Array.Resize(ref owned, mats.Length);
            if (owned[i]) return;
            var copy = new Material(mats[i]);
            copy.name = mats[i].name + " (Instance)";
            mats[i] = copy;
            owned[i] = true;
        }

        protected virtual Bounds LocalBoundsOfMesh => new Bounds(Vector3.zero, Vector3.zero);

        /// <summary>The world-space box around the local bounds.</summary>
        public Bounds bounds
        {
            get
            {
                var lb = localBounds;
                var t = transform;
                var b = new Bounds(t.TransformPoint(lb.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var c = lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    b.Encapsulate(t.TransformPoint(c));
                }
                return b;
            }
        }

        private Bounds? localBoundsOverride;

        public Bounds localBounds { get => localBoundsOverride ?? LocalBoundsOfMesh; set => localBoundsOverride = value; }
    }

    public partial class MeshRenderer : Renderer
    {
        protected override Bounds LocalBoundsOfMesh => GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? base.LocalBoundsOfMesh;
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        private Transform[] boneList = new Transform[0];
        private Dictionary<int, float> blendWeights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get => (Transform[])boneList.Clone(); set => boneList = (Transform[])(value ?? new Transform[0]).Clone(); }

        protected override Bounds LocalBoundsOfMesh => sharedMesh != null ? sharedMesh.bounds : base.LocalBoundsOfMesh;

        /// <summary>The weight (0..100) of a blend shape of the shared mesh; 0 until set.</summary>
        public float GetBlendShapeWeight(int index) => blendWeights.TryGetValue(index, out var w) ? w : 0f;

        public void SetBlendShapeWeight(int index, float value)
        {
            if (sharedMesh == null || index < 0 || index >= sharedMesh.blendShapeCount)
            {
                Debug.LogError("SetBlendShapeWeight: index " + index + " is out of range.");
                return;
            }
            blendWeights[index] = value;
        }

        /// <summary>A snapshot of the mesh with the current blend shape weights applied (bones are not skinned here).</summary>
        public void BakeMesh(Mesh mesh) => BakeMesh(mesh, false);

        public void BakeMesh(Mesh mesh, bool useScale)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            if (sharedMesh == null) { mesh.Clear(); return; }
            var v = sharedMesh.vertices;
            var n = sharedMesh.norms;
            foreach (var pair in blendWeights)
            {
                if (pair.Value == 0 || pair.Key >= sharedMesh.blendShapeCount) continue;
                var dv = new Vector3[v.Length];
                var dn = new Vector3[v.Length];
                sharedMesh.SampleBlendShape(pair.Key, pair.Value, dv, dn);
                for (int i = 0; i < v.Length; i++) v[i] += dv[i];
                if (n.Length == v.Length) for (int i = 0; i < n.Length; i++) n[i] += dn[i];
            }
            mesh.Clear();
            mesh.vertices = v;
            if (n.Length == v.Length) mesh.norms = n;
            mesh.uv = sharedMesh.uv;
            mesh.triangles = sharedMesh.triangles;
            mesh.RecalculateBounds();
        }
    }

    public partial class MeshFilter : Component
    {
        private Mesh shared;
        private bool ownsMesh;

        public Mesh sharedMesh { get => shared; set { shared = value; ownsMesh = false; } }

        /// <summary>The filter's own copy of the mesh, made from the shared one on first use.</summary>
        public Mesh mesh
        {
            get
            {
                if (shared == null) { shared = new Mesh(); ownsMesh = true; }
                if (!ownsMesh) { shared = shared.Copy(); shared.name += " Instance"; ownsMesh = true; }
                return shared;
            }
            set { shared = value; ownsMesh = true; }
        }
    }

    public partial class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0];
        internal Vector3[] norms = new Vector3[0];
        private Vector2[] uvs = new Vector2[0];
        private Color[] cols = new Color[0];
        private int[] tris = new int[0];
        private Bounds meshBounds;
        private List<BlendShape> shapes = new List<BlendShape>();

        [Serializable]
        private class BlendShape
        {
            public string name;
            public List<float> weights = new List<float>();
            public List<Vector3[]> deltaVertices = new List<Vector3[]>();
            public List<Vector3[]> deltaNormals = new List<Vector3[]>();
        }

        public Mesh() { }

        public int vertexCount => verts.Length;
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = (Color[])(value ?? new Color[0]).Clone(); }
        public int[] triangles { get => (int[])tris.Clone(); set => tris = (int[])(value ?? new int[0]).Clone(); }
        public Bounds bounds { get => meshBounds; set => meshBounds = value; }

        public void Clear()
        {
            verts = new Vector3[0]; norms = new Vector3[0]; uvs = new Vector2[0]; cols = new Color[0]; tris = new int[0];
            meshBounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { meshBounds = new Bounds(); return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            meshBounds = b;
        }

        /// <summary>Area-weighted vertex normals from the triangles.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                if (a >= verts.Length || b >= verts.Length || c >= verts.Length) continue;
                var f = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        public int blendShapeCount => shapes.Count;

        public string GetBlendShapeName(int shapeIndex)
        {
            if (shapeIndex < 0 || shapeIndex >= shapes.Count) throw new ArgumentOutOfRangeException(nameof(shapeIndex));
            return shapes[shapeIndex].name;
        }

        /// <summary>The index of the named blend shape, or -1.</summary>
        public int GetBlendShapeIndex(string blendShapeName) => shapes.FindIndex(s => s.name == blendShapeName);

        /// <summary>Host: adds a frame (one delta per vertex) to a named blend shape.</summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (deltaVertices == null || deltaVertices.Length != verts.Length) throw new ArgumentException("Blend shape frames need one delta per vertex.");
            var shape = shapes.FirstOrDefault(s => s.name == shapeName);
            if (shape == null) { shape = new BlendShape { name = shapeName }; shapes.Add(shape); }
            else if (shape.weights.Count > 0 && frameWeight <= shape.weights[shape.weights.Count - 1]) throw new ArgumentException("Blend shape frame weights must increase.");
            shape.weights.Add(frameWeight);
            shape.deltaVertices.Add((Vector3[])deltaVertices.Clone());
            shape.deltaNormals.Add(deltaNormals != null ? (Vector3[])deltaNormals.Clone() : new Vector3[verts.Length]);
        }

        public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            var s = shapes[shapeIndex];
            if (deltaVertices != null) Array.Copy(s.deltaVertices[frameIndex], deltaVertices, Math.Min(deltaVertices.Length, s.deltaVertices[frameIndex].Length));
            if (deltaNormals != null) Array.Copy(s.deltaNormals[frameIndex], deltaNormals, Math.Min(deltaNormals.Length, s.deltaNormals[frameIndex].Length));
        }

        /// <summary>The deltas at a weight: interpolated between the frames around it (from zero below the first).</summary>
        internal void SampleBlendShape(int shapeIndex, float weight, Vector3[] dv, Vector3[] dn)
        {
            var s = shapes[shapeIndex];
            if (s.weights.Count == 0) return;
            int hi = s.weights.FindIndex(w => w >= weight);
            if (hi < 0) hi = s.weights.Count - 1;
            float w1 = s.weights[hi], w0 = hi > 0 ? s.weights[hi - 1] : 0f;
            float t = w1 - w0 != 0 ? (weight - w0) / (w1 - w0) : 1f;
            for (int i = 0; i < dv.Length && i < s.deltaVertices[hi].Length; i++)
            {
                var v0 = hi > 0 ? s.deltaVertices[hi - 1][i] : Vector3.zero;
                var n0 = hi > 0 ? s.deltaNormals[hi - 1][i] : Vector3.zero;
                dv[i] = v0 + (s.deltaVertices[hi][i] - v0) * t;
                dn[i] = n0 + (s.deltaNormals[hi][i] - n0) * t;
            }
        }

        internal Mesh Copy()
        {
            var m = new Mesh { name = name, verts = verts, norms = norms, uvs = uvs, cols = cols, tris = tris, meshBounds = meshBounds };
            m.shapes = shapes.Select(s => new BlendShape { name = s.name, weights = new List<float>(s.weights), deltaVertices = new List<Vector3[]>(s.deltaVertices), deltaNormals = new List<Vector3[]>(s.deltaNormals) }).ToList();
            return m;
        }
    }
}
