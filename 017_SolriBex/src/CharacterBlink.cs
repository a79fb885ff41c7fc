/*
 * Runs an endless blink loop on an MEC coroutine that uses DOTween to tween the listed
 * blendshapes' weight up to a target and back to zero, reporting the inverse of that weight to
 * CharacterBlendshape. Blendshape indices are resolved once from key names, by whichever runs
 * first of Start and the coroutine. Migrate re-resolves them against renderers found by name on
 * another hierarchy. SetRandomBlink makes blinks other than every randomCycle-th one pick a random
 * depth, speed and hold time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MEC;
using UnityEngine;
using Random = UnityEngine.Random;

public class CharacterBlink : MonoBehaviour, IMigrateable
{
    /// <summary>
    /// Seconds to wait before the first blink, and between blinks when random blinking is off.
    /// </summary>
    public float intervalBlink = 4;

    public float minBlinkValue = 10;
    public float maxBlinkValue = 100;

    public float minBlinkInterval = 0.5f;
    public float maxBlinkInterval = 2f;

    public float minBlinkDuration = 0.5f;
    public float maxBlinkDuration = 2f;

    public float minBlinkDelay = 0.5f;
    public float maxBlinkDelay = 2f;

    public float duration;
    public float delay;
    /// <summary>
    /// Every blink whose count is a multiple of this is a full blink to 100 with the fixed duration
    /// and delay, even in random mode; with 5, that is blinks 5, 10, 15 and so on.
    /// </summary>
    public int randomCycle = 5;

    public CollectionOfBlendshapeKeys blendshapeCollections;

    /// <summary>
    /// The last tweened weight, shared by the closing and opening tweens so that each starts where
    /// the previous one stopped.
    /// </summary>
    float currentValue;
    CharacterBlendshape characterBlendshape;
    int currentCycle;

    CoroutineHandle blinkHandler;
    public bool isRandomBlink;
    public bool BlinkDisabledByTraits { get; set; }
    /// <summary>
    /// Ensures the lookup from Start and from the coroutine runs only once, while Migrate resolves
    /// indices again regardless.
    /// </summary>
    bool inited;

    #region Unity
    public void Start()
    {
        InitializeBlendshapeIndices();
        characterBlendshape = GetComponent<CharacterBlendshape>();
    }
    /// <summary>
    /// OnEnable runs before Start, so the coroutine resolves the indices itself, and each re-enable
    /// begins again with the intervalBlink wait.
    /// </summary>
    private void OnEnable()
    {
        blinkHandler = Timing.RunCoroutine(Blinking());
    }

    private void OnDisable()
    {
        Timing.KillCoroutines(blinkHandler);
    }
    #endregion

    #region Blink Utilities
    public void SetRandomBlink(bool enable)
    {
        isRandomBlink = enable;
    }
    /// <summary>
    /// Zeroes the weights directly without touching currentValue, so the next tween still starts
    /// from its last value.
    /// </summary>
    public void ResetBlink()
    {
        foreach (BodyBlendshapeKeyValuePair i in blendshapeCollections.blendshapesData)
        {
            foreach (BlendshapeKeys j in i.BlendshapeKeys)
            {
                if (j.blendshapeIndex == -1)
                {
                    continue;
                }
                i.Renderer.SetBlendShapeWeight(j.blendshapeIndex, 0);
            }
        }
    }

    void InitializeBlendshapeIndices()
    {
        if (inited)
        {
            return;
        }
        foreach (BodyBlendshapeKeyValuePair collection in blendshapeCollections.blendshapesData)
        {
            foreach (BlendshapeKeys key in collection.BlendshapeKeys)
            {
                // A name not found in the mesh only logs a warning and leaves the key's previous
                // index in place.
                int blendshapeIndex = collection.Renderer.sharedMesh.GetBlendShapeIndex(key.key);
                if (blendshapeIndex != -1)
                {
                    key.blendshapeIndex = blendshapeIndex;
                }
                else
                {
                    Debug.LogWarning($"Blendshape '{key.key}' not found in the mesh '{collection.Renderer.name}'.");
                }
            }
        }
        inited = true;
    }
    #endregion

    IEnumerator<float> Blinking()
    {
        InitializeBlendshapeIndices();
        yield return Timing.WaitForSeconds(intervalBlink);
        while(true)
        {
            currentCycle++;
            float targetValue;
            float currentDuration;
            float currentDelay;
            if (currentCycle % randomCycle == 0)
            {
                targetValue = 100;
                currentDuration = duration;
                currentDelay = delay;
            }
            else if (isRandomBlink)
            {
                targetValue = Random.Range(minBlinkValue, maxBlinkValue);
                currentDuration = Random.Range(minBlinkDuration, maxBlinkDuration);
                currentDelay = Random.Range(minBlinkDelay, maxBlinkDelay);
            }
            else
            {
                targetValue = 100;
                currentDuration = duration;
                currentDelay = delay;
            }
            // The setter writes the value to every key and passes (100 - value) / 100 on, so a
            // weight of 100 gives 0, 40 gives 0.6 and 0 gives 1.
            DOTween.To(() => currentValue, value =>
            {
                currentValue = value;
                foreach (BodyBlendshapeKeyValuePair i in blendshapeCollections.blendshapesData)
                {
                    foreach (BlendshapeKeys j in i.BlendshapeKeys)
                    {
                        if (j.blendshapeIndex == -1)
                        {
                            continue;
                        }
                        i.Renderer.SetBlendShapeWeight(j.blendshapeIndex, value);
                    }
                }
                float normalizeValue = (100 - currentValue) / 100;
                characterBlendshape.UpdateBlendshape(normalizeValue);
            }, targetValue, currentDuration);

            // The wait covers the tween plus the hold, so a 0.2 s duration with a 0.1 s delay
            // waits 0.3 s before opening.
            yield return Timing.WaitForSeconds(currentDelay + currentDuration);

            DOTween.To(() => currentValue, value =>
            {
                currentValue = value;
                foreach (BodyBlendshapeKeyValuePair i in blendshapeCollections.blendshapesData)
                {
                    foreach (BlendshapeKeys j in i.BlendshapeKeys)
                    {
                        if (j.blendshapeIndex == -1)
                        {
                            continue;
                        }
                        i.Renderer.SetBlendShapeWeight(j.blendshapeIndex, value);
                    }
                }
                float normalizeValue = (100 - currentValue) / 100;
                characterBlendshape.UpdateBlendshape(normalizeValue);
            }, 0, currentDuration);

            // The opening tween's duration is added, so the gap after the weight returns to 0
            // equals the interval: with intervalBlink 4 and duration 0.2, the next blink begins
            // 4.2 s after opening starts.
            float currentIntervalBlink = isRandomBlink ? Random.Range(minBlinkInterval, maxBlinkInterval) : intervalBlink;
            yield return Timing.WaitForSeconds(currentIntervalBlink + currentDuration);
        }
    }
    /// <summary>
    /// Points each collection at the first SkinnedMeshRenderer under target with the same name,
    /// then looks each key up again in that mesh. Collections with no match keep their old renderer
    /// and indices.
    /// </summary>
    public void Migrate(Transform target)
    {
        SkinnedMeshRenderer[] targetRenderers = target.GetComponentsInChildren<SkinnedMeshRenderer>();

        SkinnedMeshRenderer FindRendererInTarget(string name)
        {
            return targetRenderers.FirstOrDefault(t => t.name == name);
        }

        for (int i = 0; i < blendshapeCollections.blendshapesData.Count; i++)
        {
            var collection = blendshapeCollections.blendshapesData[i];
            // collection is the same list entry, so after the assignment below its Renderer is
            // already the new one.
            var newRenderer = FindRendererInTarget(collection.Renderer.name);

            if (newRenderer != null)
            {
                Debug.Log($"Migrating renderer {collection.Renderer.name} to {newRenderer.name}");
                blendshapeCollections.blendshapesData[i].Renderer = newRenderer;
            }
            else
            {
                Debug.LogWarning($"No matching renderer found on target for {collection.Renderer.name}");
                continue;
            }
            for (int j = 0; j < collection.BlendshapeKeys.Count; j++)
            {
                var key = collection.BlendshapeKeys[j];
                int blendshapeIndex = newRenderer.sharedMesh.GetBlendShapeIndex(key.key);

                if (blendshapeIndex != -1)
                {
                    key.blendshapeIndex = blendshapeIndex;
                }
                else
                {
                    Debug.LogWarning($"Blendshape '{key.key}' not found in the target mesh '{newRenderer.name}'.");
                }
            }
        }
    }
}
