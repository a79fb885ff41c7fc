using System;
using System.Collections.Generic;
using DG.Tweening;
using MEC;
using UnityEngine;

namespace ZalroVia
{
    /// <summary>
    /// General helpers shared by the character, chat and UI scripts: index checks, child clean-up,
    /// weighted random picks, canvas fades, blend shape lookup and delayed actions.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// True when index does not address an item of a collection holding count items.
        /// </summary>
        public static bool OutOfIndex(int count, int index)
        {
            return index < 0 || index >= count;
        }

        /// <summary>
        /// Destroys every child of parent; the children are gone at the end of the frame.
        /// </summary>
        public static void DestroyAllChild(this Transform parent)
        {
            if (parent == null)
            {
                return;
            }
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Picks one item of list at random. Items that are IWeighted are picked in proportion to
        /// their Weight; other items have equal odds. An empty list yields false.
        /// </summary>
        public static bool TryGetRandomFromList<T>(this List<T> list, out T item)
        {
            return TryGetRandomFromList(list, null, out item, out _);
        }

        /// <summary>
        /// Picks one item of list at random, skipping the indices held in excludedIdx, and gives
        /// its index. Yields false when no index is left to pick from.
        /// </summary>
        public static bool TryGetRandomFromList<T>(this List<T> list, HashSet<int> excludedIdx, out T item, out int index)
        {
            item = default;
            index = -1;
            if (list == null)
            {
                return false;
            }

            List<int> candidates = new List<int>();
            float totalWeight = 0f;
            for (int i = 0; i < list.Count; i++)
            {
                if (excludedIdx != null && excludedIdx.Contains(i))
                {
                    continue;
                }
                candidates.Add(i);
                totalWeight += WeightOf(list[i]);
            }

            if (candidates.Count == 0)
            {
                return false;
            }

            if (totalWeight <= 0f)
            {
                index = candidates[UnityEngine.Random.Range(0, candidates.Count)];
            }
            else
            {
                // A roll equal to the total (the range includes its end) falls to the last
                // candidate that has a weight.
                float roll = UnityEngine.Random.Range(0f, totalWeight);
                foreach (int candidate in candidates)
                {
                    float weight = WeightOf(list[candidate]);
                    if (weight <= 0f)
                    {
                        continue;
                    }
                    index = candidate;
                    if (roll < weight)
                    {
                        break;
                    }
                    roll -= weight;
                }
            }

            item = list[index];
            return true;
        }

        private static float WeightOf<T>(T item)
        {
            if (item is IWeighted weighted)
            {
                return Mathf.Max(0f, weighted.Weight);
            }
            return 1f;
        }

        /// <summary>
        /// Fades the alpha of canvas to target over duration with ease, then calls onEnd.
        /// </summary>
        public static void PlayTo(CanvasGroup canvas, float duration, float target, Action onEnd, Ease ease)
        {
            FadeTween(canvas, duration, target, onEnd).SetEase(ease);
        }

        /// <summary>
        /// Fades the alpha of canvas to target over duration along the curve, then calls onEnd.
        /// </summary>
        public static void PlayTo(CanvasGroup canvas, float duration, float target, Action onEnd, AnimationCurve ease)
        {
            FadeTween(canvas, duration, target, onEnd).SetEase(ease);
        }

        private static Tween FadeTween(CanvasGroup canvas, float duration, float target, Action onEnd)
        {
            return DOTween.To(() => canvas.alpha, value => canvas.alpha = value, target, duration)
                .OnComplete(() => onEnd?.Invoke());
        }

        /// <summary>
        /// The index of the blend shape called blendShapeName on the renderer's mesh, or -1 when
        /// the renderer has no mesh or the mesh has no such blend shape.
        /// </summary>
        public static int GetBlendShapeIndex(this SkinnedMeshRenderer renderer, string blendShapeName)
        {
            if (renderer == null || renderer.sharedMesh == null)
            {
                return -1;
            }
            return renderer.sharedMesh.GetBlendShapeIndex(blendShapeName);
        }

        /// <summary>
        /// A coroutine for Timing.RunCoroutine that waits delay seconds, then calls act.
        /// </summary>
        public static IEnumerator<float> DelayAndAct(float delay, Action act)
        {
            yield return Timing.WaitForSeconds(delay);
            act?.Invoke();
        }
    }
}
