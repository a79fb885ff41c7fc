// Stand-in for uLipSync: the analyser component, its result and the blendshape driver; audio output is plain, so nothing is analysed and results come only from whoever invokes onLipSyncUpdate.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace uLipSync
{
    /// <summary>The voice settings (phoneme samples) the analyser matches the audio against.</summary>
    public class Profile : ScriptableObject
    {
    }

    /// <summary>One analysis result: how loud the voice is and how much it sounds like each phoneme.</summary>
    [Serializable]
    public struct LipSyncInfo
    {
        /// <summary>Loudness, 0 (silent) to 1.</summary>
        public float volume;

        /// <summary>Each phoneme's share of the voice; the shares add up to 1.</summary>
        public Dictionary<string, float> phonemeRatios;
    }

    [Serializable]
    public class LipSyncUpdateEvent : UnityEvent<LipSyncInfo>
    {
    }

    /// <summary>Analyses the audio played on its object and raises onLipSyncUpdate with each result.</summary>
    public class uLipSync : MonoBehaviour
    {
        public Profile profile;

        public LipSyncUpdateEvent onLipSyncUpdate = new LipSyncUpdateEvent();
    }

    /// <summary>Scripts whose static members the project imports; it uses none of them.</summary>
    public static class TargetBlendShapeNameListLoader
    {
    }

    /// <summary>
    /// Moves blendshapes of a skinned mesh with the lip-sync results it is given: each listed
    /// blendshape goes to (phoneme share x volume x maxWeight x Multiplier) of full weight, eased
    /// over about <see cref="smoothness"/> seconds.
    /// </summary>
    public class uLipSyncBlendShape : MonoBehaviour
    {
        [Serializable]
        public class BlendShapeInfo
        {
            public string phoneme;

            /// <summary>The blendshape's index in the mesh; negative is ignored.</summary>
            public int index = -1;

            /// <summary>The share of full weight (100) this blendshape reaches, 0..1.</summary>
            public float maxWeight = 1f;
        }

        public SkinnedMeshRenderer skinnedMeshRenderer;

        public List<BlendShapeInfo> blendShapes = new List<BlendShapeInfo>();

        /// <summary>Seconds the weights take to ease to a new result; 0 moves them at once.</summary>
        public float smoothness = 0.05f;

        [SerializeField] private float multiplier = 1f;

        private LipSyncInfo info;

        public float Multiplier
        {
            get => multiplier;
            set => multiplier = value;
        }

        /// <summary>Takes a new result; the weights follow it from the next LateUpdate.</summary>
        public void OnLipSyncUpdate(LipSyncInfo info)
        {
            this.info = info;
        }

        private void LateUpdate()
        {
            if (skinnedMeshRenderer == null || blendShapes == null) return;

            float step = smoothness > 0f ? 1f - Mathf.Exp(-Time.deltaTime / smoothness) : 1f;
            var targets = new Dictionary<int, float>();
            foreach (var shape in blendShapes)
            {
                if (shape == null || shape.index < 0) continue;
                float ratio = 0f;
                if (info.phonemeRatios != null && shape.phoneme != null)
                {
                    info.phonemeRatios.TryGetValue(shape.phoneme, out ratio);
                }
                float target = ratio * info.volume * shape.maxWeight * multiplier * 100f;
                targets.TryGetValue(shape.index, out float sum);
                targets[shape.index] = sum + target;
            }

            foreach (var pair in targets)
            {
                float current = skinnedMeshRenderer.GetBlendShapeWeight(pair.Key);
                skinnedMeshRenderer.SetBlendShapeWeight(pair.Key, Mathf.Clamp(Mathf.Lerp(current, pair.Value, step), 0f, 100f));
            }
        }
    }
}
