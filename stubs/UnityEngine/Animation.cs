// Stand-in for the Unity engine's animation types: Animator, AnimationClip, AnimationCurve/Keyframe, Gradient, HumanBodyBones.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A clip: its length comes from the curves set on it (the last key's time), as in the engine.</summary>
    public partial class AnimationClip : Object
    {
        internal readonly List<(string path, Type type, string property, AnimationCurve curve)> curves = new List<(string, Type, string, AnimationCurve)>();

        public WrapMode wrapMode { get; set; }

        public float length
        {
            get
            {
                float end = 0f;
                foreach (var c in curves)
                    if (c.curve != null && c.curve.length > 0) end = Mathf.Max(end, c.curve[c.curve.length - 1].time);
                return end;
            }
        }

        public bool isLooping => wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong;

        /// <summary>How a clip gets its length: the host sets curves on it, as an editor tool would.</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curves.RemoveAll(c => c.path == relativePath && c.type == type && c.property == propertyName);
            if (curve != null) curves.Add((relativePath, type, propertyName, curve));
        }

        /// <summary>Applies the clip's Transform curves (localPosition/localScale/localEulerAngles .x/.y/.z) at the given time.</summary>
        public void SampleAnimation(GameObject go, float time)
        {
            if (go == null) return;
            foreach (var c in curves)
            {
                if (c.type != typeof(Transform) || c.curve == null) continue;
                var target = string.IsNullOrEmpty(c.path) ? go.transform : go.transform.Find(c.path);
                if (target == null) continue;
                float v = c.curve.Evaluate(time);
                string[] parts = c.property.Split('.');
                if (parts.Length != 2) continue;
                int axis = parts[1] == "x" ? 0 : parts[1] == "y" ? 1 : parts[1] == "z" ? 2 : -1;
                if (axis < 0) continue;
                switch (parts[0])
                {
                    case "m_LocalPosition":
                    case "localPosition": { var p = target.localPosition; p[axis] = v; target.localPosition = p; break; }
                    case "m_LocalScale":
                    case "localScale": { var s = target.localScale; s[axis] = v; target.localScale = s; break; }
                    case "localEulerAngles": { var e = target.localEulerAngles; e[axis] = v; target.localEulerAngles = e; break; }
                }
            }
        }
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimationClip> clips = new List<AnimationClip>();
        internal readonly List<string> layerNames = new List<string> { "Base Layer" };

        public RuntimeAnimatorController() { }

        /// <summary>The host's handle (controllers are assets in the engine): a state per clip, and the layers after the base one.</summary>
        public RuntimeAnimatorController(IEnumerable<AnimationClip> clips, params string[] extraLayers)
        {
            if (clips != null) this.clips.AddRange(clips);
            if (extraLayers != null) layerNames.AddRange(extraLayers);
        }

        public virtual AnimationClip[] animationClips => clips.ToArray();
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    /// <summary>
    /// Plays the states of its controller (a state per clip, named as the clip): the current state's time advances
    /// on the player loop. Layers and parameters hold their values; nothing is drawn.
    /// </summary>
    public partial class Animator : Behaviour
    {
        private RuntimeAnimatorController controller;
        [NonSerialized] private readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        [NonSerialized] private readonly Dictionary<int, (int hash, float time)> layerStates = new Dictionary<int, (int, float)>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set { controller = value; layerStates.Clear(); Hook(); }
        }

        private int layerCount => controller == null ? 0 : controller.layerNames.Count;

        public static int StringToHash(string name)
        {
            // A stable hash of the name (FNV-1a), so equal names give equal hashes across runs.
            unchecked
            {
                uint h = 2166136261;
                foreach (char ch in name ?? "") { h ^= ch; h *= 16777619; }
                return (int)h;
            }
        }

        private AnimationClip ClipFor(int hash) =>
            controller?.animationClips.FirstOrDefault(c => c != null && (StringToHash(c.name) == hash || StringToHash(LayerPrefix(0) + c.name) == hash));

        private string LayerPrefix(int layer) => controller != null && layer >= 0 && layer < controller.layerNames.Count ? controller.layerNames[layer] + "." : "";

        public bool HasState(int layerIndex, int stateID) => layerIndex >= 0 && layerIndex < layerCount && ClipFor(stateID) != null;

        public int GetLayerIndex(string layerName) => controller == null ? -1 : controller.layerNames.IndexOf(layerName);

        public float GetLayerWeight(int layerIndex)
        {
            if (layerIndex < 0 || layerIndex >= layerCount) { Debug.LogError("Invalid Layer Index '" + layerIndex + "'"); return 0f; }
            return layerWeights.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1f : 0f;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex < 0 || layerIndex >= layerCount) { Debug.LogError("Invalid Layer Index '" + layerIndex + "'"); return; }
            layerWeights[layerIndex] = weight;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int l = layer < 0 ? 0 : layer;
            var clip = ClipFor(stateNameHash);
            if (clip == null) { Debug.LogWarning("Animator.GotoState: State could not be found"); return; }
            float t = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            layerStates[l] = (stateNameHash, t);
            Hook();
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!layerStates.TryGetValue(layerIndex, out var s))
            {
                var first = controller?.animationClips.FirstOrDefault(c => c != null);
                if (first == null) return default;
                s = (StringToHash(first.name), 0f);
                layerStates[layerIndex] = s;
                Hook();
            }
            return new AnimatorStateInfo { shortNameHash = s.hash, normalizedTime = s.time };
        }

        private void Hook()
        {
            EngineHost.OnFrame -= Step;
            EngineHost.OnFrame += Step;
        }

        private void Step()
        {
            if (destroyed) { EngineHost.OnFrame -= Step; return; }
            if (!isActiveAndEnabled) return;
            foreach (var l in layerStates.Keys.ToArray())
            {
                var s = layerStates[l];
                var clip = ClipFor(s.hash);
                if (clip == null || clip.length <= 0f) continue;
                float t = s.time + Time.deltaTime / clip.length;
                // A clip that does not loop holds its last frame; its normalized time still grows past 1, as in the engine.
                layerStates[l] = (s.hash, t);
            }
        }
    }

    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg = 1, RightUpperLeg = 2, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5, RightFoot = 6,
        Spine = 7, Chest = 8, Neck = 9, Head = 10, LeftShoulder = 11, RightShoulder = 12, LeftUpperArm = 13, RightUpperArm = 14,
        LeftLowerArm = 15, RightLowerArm = 16, LeftHand = 17, RightHand = 18, LeftToes = 19, RightToes = 20, LeftEye = 21,
        RightEye = 22, Jaw = 23, LeftThumbProximal = 24, LeftThumbIntermediate = 25, LeftThumbDistal = 26,
        LeftIndexProximal = 27, LeftIndexIntermediate = 28, LeftIndexDistal = 29, LeftMiddleProximal = 30,
        LeftMiddleIntermediate = 31, LeftMiddleDistal = 32, LeftRingProximal = 33, LeftRingIntermediate = 34,
        LeftRingDistal = 35, LeftLittleProximal = 36, LeftLittleIntermediate = 37, LeftLittleDistal = 38,
        RightThumbProximal = 39, RightThumbIntermediate = 40, RightThumbDistal = 41, RightIndexProximal = 42,
        RightIndexIntermediate = 43, RightIndexDistal = 44, RightMiddleProximal = 45, RightMiddleIntermediate = 46,
        RightMiddleDistal = 47, RightRingProximal = 48, RightRingIntermediate = 49, RightRingDistal = 50,
        RightLittleProximal = 51, RightLittleIntermediate = 52, RightLittleDistal = 53, UpperChest = 54, LastBone = 55
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0; outTangent = 0; }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    /// <summary>A curve of keys, evaluated with cubic Hermite segments between keys and clamped at the ends.</summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private List<Keyframe> m_Curve = new List<Keyframe>();

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => m_Curve.ToArray();
            set { m_Curve = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToList(); }
        }

        public int length => m_Curve.Count;

        public Keyframe this[int index] => m_Curve[index];

        public float Evaluate(float time)
        {
            if (m_Curve.Count == 0) return 0f;
            if (time <= m_Curve[0].time) return m_Curve[0].value;
            var last = m_Curve[m_Curve.Count - 1];
            if (time >= last.time) return last.value;
            int i = 0;
            while (i < m_Curve.Count - 1 && m_Curve[i + 1].time < time) i++;
            var a = m_Curve[i];
            var b = m_Curve[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float h00 = 2 * t3 - 3 * t2 + 1, h10 = t3 - 2 * t2 + t, h01 = -2 * t3 + 3 * t2, h11 = t3 - t2;
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }

    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public enum GradientMode { Blend = 0, Fixed = 1 }

    /// <summary>Colour and alpha keys over 0..1; Evaluate blends between the keys around the time (or takes the next key, in Fixed mode).</summary>
    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set => m_ColorKeys = (value ?? new GradientColorKey[0]).OrderBy(k => k.time).ToArray();
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set => m_AlphaKeys = (value ?? new GradientAlphaKey[0]).OrderBy(k => k.time).ToArray();
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            var rgb = Sample(m_ColorKeys.Select(k => (k.time, new Vector3(k.color.r, k.color.g, k.color.b))).ToArray(), time, Vector3.one);
            var a = Sample(m_AlphaKeys.Select(k => (k.time, new Vector3(k.alpha, 0, 0))).ToArray(), time, Vector3.one);
            return new Color(rgb.x, rgb.y, rgb.z, a.x);
        }

        private Vector3 Sample((float time, Vector3 v)[] keys, float time, Vector3 none)
        {
            if (keys.Length == 0) return none;
            if (time <= keys[0].time) return keys[0].v;
            for (int i = 0; i < keys.Length - 1; i++)
            {
                if (time > keys[i + 1].time) continue;
                if (mode == GradientMode.Fixed) return keys[i + 1].v;
                float span = keys[i + 1].time - keys[i].time;
                float t = span <= 0f ? 1f : (time - keys[i].time) / span;
                return Vector3.Lerp(keys[i].v, keys[i + 1].v, t);
            }
            return keys[keys.Length - 1].v;
        }
    }
}
