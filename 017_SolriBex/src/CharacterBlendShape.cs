/*
 * Drives a character's blendshapes from three sources: per-emotion lipsync keys that feed
 * uLipSyncBlendShape components, per-emotion body keys written to SkinnedMeshRenderers with
 * DOTween, and injected keys merged in by renderer name. InitiateRuntimeBlendshape or
 * SetupOverrideLipsync builds one uLipSyncBlendShape per renderer and wires it to the uLipSync
 * update event. SetBlendshape then clears the previous emotion, stores the new one and loads its
 * lipsync and body keys. UpdateBlendshape scales the stored body and injected keys by a factor
 * from 0 to 1, and emotions with no entries fall back to Neutral. A separate MEC coroutine plays
 * random twitches on configured keys and restores snapshotted weights when stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using MEC;
using ZalroVia;
using NaughtyAttributes;
using uLipSync;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Holds the serialized emotion tables and the runtime state built from them. blink and dresser are
/// read in Start and may stay null; a null blink makes every blink check behave as if blinking were
/// enabled.
/// </summary>
public class CharacterBlendshape : MonoBehaviour, IMigrateable, IcharacterController
{
    /// <summary>
    /// Copied into each uLipSyncBlendShape when it is created, so changing these later affects only
    /// components built afterwards.
    /// </summary>
    public float smoothBlendshape = 0.1f;
    public float multiplierBlendshape = 1f;
    public uLipSync.uLipSync uli;
    public List<SkinnedMeshRenderer> renderers;
    public GameObject targetBlendshapeRuntime;
    [SerializeField] public List<LipsyncEmoji> lipsyncData = new List<LipsyncEmoji>();
    [SerializeField] public List<EmotionBasedBody> bodyBlendshapeData = new List<EmotionBasedBody>();

    /// <summary>
    /// Maps each lipsync renderer to its runtime uLipSyncBlendShape. It is null until
    /// InitiateRuntimeBlendshape or SetupOverrideLipsync runs, and SetLipsyncState and
    /// SetBlendshape (when lipsync keys exist) use it without a null check.
    /// </summary>
    public Dictionary<SkinnedMeshRenderer, uLipSyncBlendShape> blendshapePair;
    /// <summary>
    /// Body keys of the emotion last applied by SetBlendshape, grouped by renderer;
    /// UpdateBlendshape scales these.
    /// </summary>
    private Dictionary<SkinnedMeshRenderer, List<BlendshapeKeys>> currentBodyData = new Dictionary<SkinnedMeshRenderer, List<BlendshapeKeys>>();
    private NewEmotion currentEmotion;
    /// <summary>
    /// Keys added through AddBodyDefaultBlendshape, matched to renderers by name and layered over
    /// the emotion's body keys.
    /// </summary>
    private List<NameBasedBlendshapeKeys> injectedBlendshape = new List<NameBasedBlendshapeKeys>();
    private CoroutineHandle randomBlendshapeCoroutine;
    private CharacterBlink blink;
    private MagicaDresser dresser;

    [SerializeField] public NewEmotion tempTestEmotion;
    
    #region RandomBlendshapeVariables

    [Header("Random Blendshape Settings")]
    public List<CollectionOfBlendshapeKeys> randomBlendshapes = new List<CollectionOfBlendshapeKeys>();

    /// <summary>
    /// Percent bounds for a twitch: the roll is divided by 100 and multiplied by the key's
    /// maxWeight.
    /// </summary>
    public float minBlendshapeValue = 10f;
    public float maxBlendshapeValue = 100f;
    public float minBlendshapeInterval = 0.5f;
    public float maxBlendshapeInterval = 2f;
    public float minBlendshapeDuration = 0.15f;
    public float maxBlendshapeDuration = 0.5f;
    public float minBlendshapeDelay = 0.1f;
    public float maxBlendshapeDelay = 0.5f;
    /// <summary>
    /// Weights captured when the random loop starts, keyed by BlendshapeKeys instance (reference
    /// equality), so two entries naming the same mesh key are tracked separately.
    /// </summary>
    private Dictionary<BlendshapeKeys, float> initialBlendshapeValues = new Dictionary<BlendshapeKeys, float>();

    public NewEmotion CurrentEmotion => currentEmotion;
    #endregion
    
    /// <summary>
    /// Set by SetBlendshape when the new emotion has its own Eyelid body keys; UpdateBlendshape
    /// then leaves injected Eyelid keys alone.
    /// </summary>
    private bool BlockInjected;
    private Coroutine forceZero;
    private CoroutineHandle randomCoroutine;
    private bool wasReset;
    
    /// <summary>
    /// GetComponent returns null when the component is absent; methods called before Start also see
    /// null here.
    /// </summary>
    private void Start()
    {
        dresser = GetComponent<MagicaDresser>();
        blink = GetComponent<CharacterBlink>();
    }

    /// <summary>
    /// Toggles every runtime lipsync component; throws if blendshapePair has not been built yet.
    /// </summary>
    public void SetLipsyncState(bool val)
    {
        foreach (var item in blendshapePair)
        {
            blendshapePair[item.Key].enabled = val;
        }
    }
    
    /// <summary>
    /// Each call allocates a new dictionary and new child objects under the runtime container
    /// without removing earlier ones. The container is created under this transform if unassigned.
    /// Components are wired to uLipSync only in play mode, so in edit mode they exist but receive
    /// no updates.
    /// </summary>
    public void InitiateRuntimeBlendshape(){
        blendshapePair = new Dictionary<SkinnedMeshRenderer, uLipSyncBlendShape>();
        if (!targetBlendshapeRuntime)
        {
            targetBlendshapeRuntime = new GameObject("RuntimeBlendshape");
            targetBlendshapeRuntime.transform.SetParent(transform);
        }
        foreach (var rendererItem in renderers)
        {
            GameObject newGameObject = new GameObject(rendererItem.name);
            uLipSyncBlendShape newComponent = newGameObject.AddComponent<uLipSyncBlendShape>();
            newComponent.skinnedMeshRenderer = rendererItem;
            newComponent.smoothness = smoothBlendshape;
            newComponent.Multiplier = multiplierBlendshape;
            newGameObject.transform.SetParent(targetBlendshapeRuntime.transform);
            // Dictionary.Add throws on a duplicate key, so each renderer may appear only once in
            // renderers.
            blendshapePair.Add(rendererItem, newComponent);
        
            // Ensure the event is being invoked properly
            if (Application.isPlaying)
            {
                uli.onLipSyncUpdate.AddListener(newComponent.OnLipSyncUpdate);
            }
        }
    }
    
    /// <summary>
    /// Replaces the lipsync setup with renderers taken from trait objects; a null or empty list
    /// changes nothing. Otherwise the old components are disabled, the map and runtime children are
    /// replaced, and lipsyncData is taken from the traits before Neutral is applied.
    /// </summary>
    public void SetupOverrideLipsync(List<TraitBlendShape> overrideLipsync)
    {
        if (overrideLipsync == null) return;
        if (overrideLipsync.Count == 0) return;
        // setting disablers
        foreach (var item in blendshapePair ?? new Dictionary<SkinnedMeshRenderer, uLipSyncBlendShape>()){
            item.Value.enabled = false;
        }
        blendshapePair = new Dictionary<SkinnedMeshRenderer, uLipSyncBlendShape>();
        // Runs with the old emotion's data and an empty map, so that emotion's lipsync weights
        // drop to 0 at once while body keys are left untouched.
        ResetBlendshape(0, 0, false);
        
        // Removes every runtime listener on the event, including ones not added by this class,
        // before the new components subscribe.
        uli.onLipSyncUpdate.RemoveAllListeners();
        if (!targetBlendshapeRuntime)
        {
            targetBlendshapeRuntime = new GameObject("RuntimeBlendshape");
            targetBlendshapeRuntime.transform.SetParent(transform);
        }
        ZalroVia.Utilities.DestroyAllChild(targetBlendshapeRuntime.transform);
        lipsyncData = new List<LipsyncEmoji>();
        foreach (var item in overrideLipsync)
        {
            // Only the first SkinnedMeshRenderer under each trait is used; traits without one are
            // skipped entirely, including their lipsync data.
            var rendererOverride = item.GetComponentInChildren<SkinnedMeshRenderer>();
            if (rendererOverride == null) continue;

            GameObject newGameObject = new GameObject(rendererOverride.name + "_Override");
            uLipSyncBlendShape newComponent = newGameObject.AddComponent<uLipSyncBlendShape>();
            newComponent.skinnedMeshRenderer = rendererOverride;
            newComponent.smoothness = smoothBlendshape;
            newComponent.Multiplier = multiplierBlendshape;
            newGameObject.transform.SetParent(targetBlendshapeRuntime.transform);
            blendshapePair.Add(rendererOverride, newComponent);
            uli.onLipSyncUpdate.AddListener(newComponent.OnLipSyncUpdate);

            // Overwritten for each trait, so lipsyncData ends up as the data of the last trait
            // that had a renderer; if none had one, it stays the empty list assigned above.
            lipsyncData = item.LipsyncData;
        }

        // resetBody false skips the body reset, but with durationBody 0 SetBlendshape still writes
        // 0 to Neutral's body keys.
        SetBlendshape(NewEmotion.Neutral, 0, 0, false);
    }

    public void SetEvent()
    {
        
    }
    
    public void SetBlendshapeTest()
    {
        SetBlendshape(tempTestEmotion);
    }
    
    //Funtion to start all blendshape keys to normal
    public void ResetBlendshape(float durationLip = 0, float durationBody = 0, bool resetBody = true)
    {
        ResetBlendshape(currentEmotion, durationLip, durationBody, resetBody);
    }
    /// <summary>
    /// Zeroes the lipsync keys of the given emotion. With resetBody it also zeroes the body keys
    /// and returns injected keys to their maxWeight. Zero durations write immediately and positive
    /// ones tween linearly. Lookups fall back to Neutral as in SetBlendshape.
    /// </summary>
    public void ResetBlendshape(NewEmotion emotion, float durationLip = 0, float durationBody = 0, bool resetBody = true)
    {
        var newEmotion = emotion;
        var blendshapeData = FindBlendshapeKeysForEmotion(newEmotion);
        CheckBlinkDisable(newEmotion);
        var bodyBlendshapeData = FindBodyBlendshapeKeysForEmotion(newEmotion);

        // reset lipsync
        foreach (var rendererData in blendshapeData)
        {
            foreach (var blendshapeKeyValue in rendererData.Value)
            {
                // GetBlendShapeIndex returns -1 for a name the mesh lacks; such keys are skipped
                // silently.
                int blendShapeIndex = rendererData.Key.sharedMesh.GetBlendShapeIndex(blendshapeKeyValue.key);
                if (blendShapeIndex >= 0)
                {
                    if (durationLip > 0)
                    {
                        DOTween.To(() => rendererData.Key.GetBlendShapeWeight(blendShapeIndex),
                                x => rendererData.Key.SetBlendShapeWeight(blendShapeIndex, x), 0, durationLip)
                            .SetEase(Ease.Linear);
                    }
                    else
                    {
                        rendererData.Key.SetBlendShapeWeight(blendShapeIndex, 0f);
                    }
                }
            }
        }

        // With resetBody false only mouth shapes are cleared; body and injected keys keep their
        // weights.
        if (!resetBody) return;
        // reset body
        foreach (var bodyBlendshape in bodyBlendshapeData)
        {
            // Eyelid keys are skipped only when a blink component exists and is disabled; with no
            // blink component every key is reset.
            foreach (var blendshapeKeyValue in bodyBlendshape.Value)
            {
                // if blink is false then don't reset blink
                if (!blink || blink.enabled || blendshapeKeyValue.type != BlendshapeType.Eyelid)
                {
                    
                    int blendShapeIndex = bodyBlendshape.Key.sharedMesh.GetBlendShapeIndex(blendshapeKeyValue.key);
                    if (blendShapeIndex >= 0)
                    {
                        if (durationBody > 0)
                        {
                            DOTween.To(() => bodyBlendshape.Key.GetBlendShapeWeight(blendShapeIndex),
                                    x => bodyBlendshape.Key.SetBlendShapeWeight(blendShapeIndex, x), 0, durationBody)
                                .SetEase(Ease.Linear);
                        }
                        else
                        {
                            bodyBlendshape.Key.SetBlendShapeWeight(blendShapeIndex, 0f);
                        }
                    }
                }
            }
        }

        // injected reset
        foreach (var blendshape in injectedBlendshape)
        {
            // The index comes from the renderer in renderers with the matching name, while the
            // tween writes through the entry's own renderer field. Injected keys always tween,
            // over 0.3 s when durationBody is 0, back to their maxWeight rather than to 0.
            int blendShapeIndex = renderers.Find(r => r.name == blendshape.rendererName)?.sharedMesh.GetBlendShapeIndex(blendshape.key) ?? -1;
            if (blendShapeIndex >= 0)
            {
                DOTween.To(() => blendshape.renderer.GetBlendShapeWeight(blendShapeIndex),
                        x => blendshape.renderer.SetBlendShapeWeight(blendShapeIndex, x), blendshape.maxWeight, durationBody > 0 ? durationBody : 0.3f)
                    .SetEase(Ease.Linear);
            }
        }
    }
    
    /// <summary>
    /// Play mode tweens the body over 0.2 s. Edit mode passes 0, which makes SetBlendshape write 0
    /// to body keys instead of tweening them to maxWeight.
    /// </summary>
    public void SetBlendshape(NewEmotion newEmotion)
    {
        if (Application.isPlaying) SetBlendshape(newEmotion, 0.2f, 0.1f);
        else SetBlendshape(newEmotion, 0, 0.1f);
    }

    /// <summary>
    /// Applies an emotion: clears the previous one, records the new one as current, rebuilds each
    /// lipsync component's key list, drives body keys, then handles injected Eyelid keys depending
    /// on whether the emotion defines its own.
    /// </summary>
    public void SetBlendshape(NewEmotion newEmotion, float durationBody, float resetBlendshapeDuration = 0.1f, bool resetBody = true)
    {
        BlockInjected = false;
        // Must run before currentEmotion changes, because this ResetBlendshape overload clears
        // whatever emotion is still current. resetBlendshapeDuration becomes the lipsync fade and
        // durationBody the body fade.
        ResetBlendshape(resetBlendshapeDuration, durationBody, resetBody);
        currentEmotion = newEmotion;

        var blendshapeData = FindBlendshapeKeysForEmotion(newEmotion);
        CheckBlinkDisable(newEmotion);
        currentBodyData = FindBodyBlendshapeKeysForEmotion(newEmotion);

        bool hasBodyData = false;

        foreach (var rendererData in blendshapeData)
        {
            // Renderers with lipsync keys but no runtime component are skipped. The component's
            // list is replaced, not appended, so keys from the previous emotion disappear.
            if (blendshapePair.TryGetValue(rendererData.Key, out var blendShape))
            {
                // reset the blendshapes
                blendShape.blendShapes = new List<uLipSyncBlendShape.BlendShapeInfo>();
                
                // Calculate new maxWeight based on the percentage
                foreach (var blendshapeKeyValue in rendererData.Value)
                {
                    var blendshapeInfo = new uLipSyncBlendShape.BlendShapeInfo
                    {
                        phoneme = blendshapeKeyValue.phoneme,
                        index = rendererData.Key.GetBlendShapeIndex(blendshapeKeyValue.key), // Get the blendshape index from the mesh
                        maxWeight = blendshapeKeyValue.maxWeight
                    };

                    // Add the blendshape info to the current blendshapes list
                    blendShape.blendShapes.Add(blendshapeInfo);
                }
            }
        }

        // Body Blendshape Setting
        foreach (var bodyBlendshape in currentBodyData)
        {
            foreach (var blendshapeKeyValue in bodyBlendshape.Value)
            {
                // Only Eyelid keys set this flag, and they set it even when blink is disabled and
                // the key itself is skipped below.
                if (blendshapeKeyValue.type == BlendshapeType.Eyelid) hasBodyData = true;
                
                // if blink is false then don't reset blink
                if (!blink || blink.enabled || blendshapeKeyValue.type != BlendshapeType.Eyelid)
                {
                    int blendShapeIndex = bodyBlendshape.Key.sharedMesh.GetBlendShapeIndex(blendshapeKeyValue.key);
                    if (blendShapeIndex >= 0)
                    {
                        if (durationBody > 0)
                        {
                            DOTween.To(() => bodyBlendshape.Key.GetBlendShapeWeight(blendShapeIndex),
                                    x => bodyBlendshape.Key.SetBlendShapeWeight(blendShapeIndex, x), blendshapeKeyValue.maxWeight, durationBody)
                                .SetEase(Ease.Linear);
                        }
                        else
                        {
                            // With zero duration the key is written as 0, not maxWeight; the
                            // weights then come from UpdateBlendshape, as StartPose does by
                            // calling it with 1.
                            bodyBlendshape.Key.SetBlendShapeWeight(blendShapeIndex, 0);
                        }
                    }
                }
            }
        }

        // When the emotion brings Eyelid keys, injected Eyelid keys fade to 0 (skipped if blink
        // exists and is disabled) and BlockInjected keeps UpdateBlendshape from raising them.
        // Otherwise they fade back to their own maxWeight. Non-Eyelid injected keys are untouched
        // in both branches.
        if (hasBodyData)
        {
            BlockInjected = true;
            // Defined
            foreach (var blendshape in injectedBlendshape)
            {
                if (blink && !blink.enabled && blendshape.type == BlendshapeType.Eyelid) continue;
                if (blendshape.type != BlendshapeType.Eyelid) continue;
                
                var renderer = renderers.Find(x => x.name == blendshape.rendererName);
                if (renderer == null) continue;
        
                int blendShapeIndex = renderer.GetBlendShapeIndex(blendshape.key);
                if (blendShapeIndex >= 0)
                {
                    DOTween.To(
                        //getter
                        () => renderer.GetBlendShapeWeight(blendShapeIndex),
                        //setter
                        x => renderer.SetBlendShapeWeight(blendShapeIndex, x), 
                        //endvalue
                        0, durationBody)
                        .SetEase(Ease.Linear);
                }
            }
        }
        else
        {
            // Default
            foreach (var blendshape in injectedBlendshape)
            {
                // Unlike the branch above, this one does not check the blink state.
                if (blendshape.type != BlendshapeType.Eyelid) continue;
                
                var renderer = renderers.Find(x => x.name == blendshape.rendererName);
                if (renderer == null) continue;

                int blendShapeIndex = renderer.GetBlendShapeIndex(blendshape.key);
                if (blendShapeIndex >= 0)
                {
                    DOTween.To(() => renderer.GetBlendShapeWeight(blendShapeIndex),
                            x => renderer.SetBlendShapeWeight(blendShapeIndex, x), blendshape.maxWeight, durationBody)
                        .SetEase(Ease.Linear);
                }
            }
        }
    }

    // set body based on 0 - 1 percentage
    public void UpdateBlendshape(float percentage)
    {
        // Scales the stored keys by percentage without tweening. Nothing happens when both
        // collections are empty or the value is outside 0 to 1 inclusive. A key present in both
        // collections, matched by renderer name and key, gets the larger of the two scaled
        // weights, so both loops write the same value to it.
        if (!currentBodyData.Any() && !injectedBlendshape.Any()) return;
        
        // Ensure percentage is within the valid range
        if (percentage < 0 || percentage > 1)
        {
            Debug.LogWarning("Percentage must be between 0 and 1.");
            return;
        }
       
        // currentBodyData update
        foreach (var bodyBlendshape in currentBodyData)
        {
            foreach (var blendshape in bodyBlendshape.Value)
            {
                if (blink && !blink.enabled && blendshape.type == BlendshapeType.Eyelid) continue;
                
                int blendShapeIndex = bodyBlendshape.Key.sharedMesh.GetBlendShapeIndex(blendshape.key);
                if (blendShapeIndex >= 0)
                {
                    // Example: body maxWeight 80, injected maxWeight 100 and percentage 0.5 give
                    // Max(40, 50) = 50.
                    float blendShapeValue = blendshape.maxWeight * percentage;

                    // Check if the same blendshape exists in injectedBlendshape
                    var injectedBlend = injectedBlendshape.FirstOrDefault(bs => bs.rendererName == bodyBlendshape.Key.name && bs.key == blendshape.key);
                    if (injectedBlend != null)
                    {
                        blendShapeValue = Mathf.Max(blendShapeValue, injectedBlend.maxWeight * percentage);
                    }

                    bodyBlendshape.Key.SetBlendShapeWeight(blendShapeIndex, blendShapeValue);
                }
            }
        }

        // injectedBlendshape update
        foreach (var defaultBlendshape in injectedBlendshape)
        {
            // Locked keys keep whatever weight they already have. Eyelid keys are skipped when
            // blink is disabled or when the current emotion owns the eyelids.
            if(defaultBlendshape.type == BlendshapeType.Locked) continue;
            if (blink && !blink.enabled && defaultBlendshape.type == BlendshapeType.Eyelid) continue;
            if (BlockInjected && defaultBlendshape.type == BlendshapeType.Eyelid) continue;
            
            var renderer = renderers.Find(x => x.name == defaultBlendshape.rendererName);
            if (renderer == null) continue;

            int blendShapeIndex = renderer.GetBlendShapeIndex(defaultBlendshape.key);
            if (blendShapeIndex >= 0)
            {
                float blendShapeValue = defaultBlendshape.maxWeight * percentage;

                // Check if the same blendshape exists in bodyBlendshape
                foreach (var bodyBlendshape in currentBodyData)
                {
                    if (bodyBlendshape.Key.name == defaultBlendshape.rendererName)
                    {
                        var bodyBlend = bodyBlendshape.Value.FirstOrDefault(bs => bs.key == defaultBlendshape.key);
                        if (bodyBlend != null)
                        {
                            blendShapeValue = Mathf.Max(blendShapeValue, bodyBlend.maxWeight * percentage);
                        }
                    }
                }

                renderer.SetBlendShapeWeight(blendShapeIndex, blendShapeValue);
            }
        }
    }

    /// <summary>
    /// Registers or raises an injected key and applies its full maxWeight at once; unknown renderer
    /// names are rejected with a warning. Entries are matched on rendererName and key, and a repeat
    /// only wins with a higher maxWeight: stored 40 then 70 updates to 70, while 70 then 40 only
    /// logs a warning.
    /// </summary>
    public void AddBodyDefaultBlendshape(NameBasedBlendshapeKeys blendshapeKeys)
    {
        var renderer = renderers.FirstOrDefault(r => r.name == blendshapeKeys.rendererName);
        if (renderer == null)
        {
            Debug.LogWarning($"Renderer with name {blendshapeKeys.rendererName} not found in the renderers list.");
            return;
        }

        int blendShapeIndex = renderer.GetBlendShapeIndex(blendshapeKeys.key);
        var existingBlendshape = injectedBlendshape.FirstOrDefault(bs => bs.rendererName == renderer?.name && bs.key == blendshapeKeys.key);
        if (existingBlendshape != null)
        {
            if (blendshapeKeys.maxWeight > existingBlendshape.maxWeight)
            {
                existingBlendshape.maxWeight = blendshapeKeys.maxWeight;
                Debug.Log($"Blendshape {blendshapeKeys.key} for renderer {blendshapeKeys.rendererName} updated with new maxWeight: {blendshapeKeys.maxWeight}.");
                renderer.SetBlendShapeWeight(blendShapeIndex, existingBlendshape.maxWeight);
            }
            else
            {
                Debug.LogWarning($"Blendshape {blendshapeKeys.key} for renderer {blendshapeKeys.rendererName} already exists with equal or higher maxWeight.");
            }
        }
        else
        {
            // The caller's object is stored by reference, so later changes to it also affect this
            // list.
            injectedBlendshape.Add(blendshapeKeys);
            renderer.SetBlendShapeWeight(blendShapeIndex, blendshapeKeys.maxWeight);
        }
    }

    /// <summary>
    /// Removes an injected key without changing the weight currently on the mesh.
    /// </summary>
    public void RemoveBodyDefaultBlendshape(string rendererName, string key)
    {
        var renderer = renderers.FirstOrDefault(r => r.name == rendererName);
        if (renderer == null)
        {
            Debug.LogWarning($"Renderer with name {rendererName} not found in the renderers list.");
            return;
        }

        // Unlike AddBodyDefaultBlendshape, the match uses the entry's renderer field, so an entry
        // whose renderer field is not this same instance is reported as not found.
        var existingBlendshape = injectedBlendshape.FirstOrDefault(bs => bs.renderer == renderer && bs.key == key);
        if (existingBlendshape != null)
        {
            injectedBlendshape.Remove(existingBlendshape);
            Debug.Log($"Blendshape {key} removed from BodyDefaultBlendshape for renderer {rendererName}.");
        }
        else
        {
            Debug.LogWarning($"Blendshape {key} not found in BodyDefaultBlendshape for renderer {rendererName}.");
        }
    }
    
    
    /// <summary>
    /// Collects lipsync keys from every entry listing the emotion and merges entries that share a
    /// renderer into one list; two entries for the same mesh with 3 and 2 keys give one list of 5.
    /// With no match the same query runs for Neutral, and if that also matches nothing the result
    /// is an empty dictionary.
    /// </summary>
    public Dictionary<SkinnedMeshRenderer,List<LipsyncBlendshapeKeys>> FindBlendshapeKeysForEmotion(NewEmotion newEmotion)
    {
        var blendshapeData = lipsyncData
            .Where(lipsyncEmoji => lipsyncEmoji.emotions.Any(emotion => emotion == newEmotion))
            .SelectMany(lipsyncEmoji => lipsyncEmoji.blendshapeKeys)
            .GroupBy(blendshapeKey => blendshapeKey.Renderer)
            .ToDictionary(
                group => group.Key,
                group => group.SelectMany(g => g.BlendshapeKeys).ToList()
            );
        
        if (blendshapeData == null || blendshapeData.Count == 0)
        {
            blendshapeData = lipsyncData
                .Where(lipsyncEmoji => lipsyncEmoji.emotions.Any(emotion => emotion == NewEmotion.Neutral))
                .SelectMany(lipsyncEmoji => lipsyncEmoji.blendshapeKeys)
                .GroupBy(blendshapeKey => blendshapeKey.Renderer)
                .ToDictionary(
                    group => group.Key,
                    group => group.SelectMany(g => g.BlendshapeKeys).ToList()
                );
        }
        
        return blendshapeData;
    }

    /// <summary>
    /// Same grouping and Neutral fallback as FindBlendshapeKeysForEmotion, applied to the body
    /// tables.
    /// </summary>
    public Dictionary<SkinnedMeshRenderer,List<BlendshapeKeys>> FindBodyBlendshapeKeysForEmotion(NewEmotion newEmotion)
    {
        var bodyBlendshapeData = this.bodyBlendshapeData
            .Where(bodyBlendshape => bodyBlendshape.emotions.Any(emotion => emotion == newEmotion))
            .SelectMany(bodyBlendshape => bodyBlendshape.blendshapeKeys)
            .GroupBy(blendshapeKey => blendshapeKey.Renderer)
            .ToDictionary(
                group => group.Key,
                group => group.SelectMany(g => g.BlendshapeKeys).ToList()
            );
        
        if (bodyBlendshapeData == null || bodyBlendshapeData.Count == 0)
        {
            bodyBlendshapeData = this.bodyBlendshapeData
                .Where(bodyBlendshape => bodyBlendshape.emotions.Any(emotion => emotion == NewEmotion.Neutral))
                .SelectMany(bodyBlendshape => bodyBlendshape.blendshapeKeys)
                .GroupBy(blendshapeKey => blendshapeKey.Renderer)
                .ToDictionary(
                    group => group.Key,
                    group => group.SelectMany(g => g.BlendshapeKeys).ToList()
                );
        }

        return bodyBlendshapeData;
    }

    /// <summary>
    /// True when the blink component reports it is disabled by traits, or when any body entry
    /// listing this exact emotion has disableBlink set; no Neutral fallback applies here.
    /// </summary>
    public bool CheckBlinkDisable(NewEmotion newEmotion)
    {
        if (blink && blink.BlinkDisabledByTraits) return true;
        return bodyBlendshapeData.Any(bodyBlendshape => 
            bodyBlendshape.emotions.Any(emotion => 
                emotion == newEmotion && bodyBlendshape.disableBlink));
    }

    internal void SetLipsyncDisable(bool val)
    {
        if (blendshapePair == null) return;
        foreach (var item in blendshapePair)
        {
        }
    }

    /// <summary>
    /// True from ForceZeroCurrent until KillForcer is called.
    /// </summary>
    public bool ForcingToZero { get; private set; }

    /// <summary>
    /// Only the latest coroutine handle is kept, so KillForcer stops the most recently started
    /// loop.
    /// </summary>
    public void ForceZeroCurrent()
    {
        forceZero = StartCoroutine(ForceZero());
        ForcingToZero = true;
    }

    public void KillForcer()
    {
        ForcingToZero = false;
        
        if (forceZero != null)
            StopCoroutine(forceZero);
    }


    /// <summary>
    /// Keys are looked up once, before the loop, so an emotion change while it runs does not change
    /// what it writes. Each frame it replaces every runtime component's key list with those lipsync
    /// keys and their configured maxWeight, overriding any other edit to those lists until stopped.
    /// </summary>
    public IEnumerator ForceZero()
    {
        var blendshapeData = FindBlendshapeKeysForEmotion(currentEmotion);
        if (!blendshapeData.Any())
        {
            // No blendshape data, use the neutral
            blendshapeData = FindBlendshapeKeysForEmotion(NewEmotion.Neutral);
        }
        // With no lipsync data at all the coroutine ends immediately, though ForcingToZero stays
        // true.
        if (!blendshapeData.Any()) yield break;
        while (true)
        {
            foreach (var rendererData in blendshapeData)
            {
                if (blendshapePair.TryGetValue(rendererData.Key, out var blendShape))
                {
                    blendShape.blendShapes = new List<uLipSyncBlendShape.BlendShapeInfo>();
                    foreach (var blendshapeKeyValue in rendererData.Value)
                    {
                        var blendshapeInfo = new uLipSyncBlendShape.BlendShapeInfo
                        {
                            phoneme = blendshapeKeyValue.phoneme,
                            index = rendererData.Key.GetBlendShapeIndex(blendshapeKeyValue.key), 
                            maxWeight = blendshapeKeyValue.maxWeight
                        };
                        blendShape.blendShapes.Add(blendshapeInfo);
                    }
                }
            }
            // Yielding a plain value in a Unity coroutine resumes it on the next frame.
            yield return 0;
        }
    }

    #region RandomBlendshapeFunctions
    
    /// <summary>
    /// Snapshots the current weights of every random key unless a loop is already running, because twitches return to those
    /// values and a reset restores them.
    /// </summary>
    public void SetRandomBlendshape(bool enable)
    {
        if (enable)
        {
            // Restarting while a loop is already running first rolls back to the kept snapshot.
            bool wasRunning = Timing.KillCoroutines(randomCoroutine) > 0;
            if (wasRunning) ResetToNormal();
            // Cleared after the rollback so that the next stop can restore the snapshot again.
            wasReset = false;
            // A fresh start discards the old snapshot, while a restart keeps the values recorded
            // before the first start.
            if (!wasRunning) initialBlendshapeValues.Clear();
            foreach (var bodyBlendshapeData in randomBlendshapes)
            {
                foreach (var bodyBlendshapePair in bodyBlendshapeData.blendshapesData)
                {
                    foreach (var blendshape in bodyBlendshapePair.BlendshapeKeys)
                    {
                        int blendShapeIndex = bodyBlendshapePair.Renderer.sharedMesh.GetBlendShapeIndex(blendshape.key);
                        // On a restart only keys missing from the snapshot are read from the mesh,
                        // because current weights may still be mid-twitch.
                        if (blendShapeIndex != -1 && (!wasRunning || !initialBlendshapeValues.ContainsKey(blendshape)))
                        {
                            initialBlendshapeValues[blendshape] = bodyBlendshapePair.Renderer.GetBlendShapeWeight(blendShapeIndex);
                        }
                    }
                }
            }

            // CancelWith ties the MEC coroutine to this GameObject; the stored handle is what
            // later kill calls use.
            randomCoroutine = Timing.RunCoroutine(RandomizeBlendshapes().CancelWith(gameObject));
        }
        else ResetToNormal();
    }

    /// <summary>
    /// Restores the snapshot through the kill callback of a tween that is still playing, or directly
    /// when no tween is active.
    /// </summary>
    private void ResetToNormal()
    {
        // Stops the loop first so that it starts no new tweens during the restore.
        Timing.KillCoroutines(randomCoroutine);
        // Only the last tween created by the loop is held in tweener; earlier tweens from the same
        // step keep running.
        if (tweener != null && tweener.IsActive() && tweener.IsPlaying()) 
        {
            tweener.OnKill(() =>
            {
                ResetToInitialBlendshapeValues();
            });
            tweener.Kill();
        }
        else ResetToInitialBlendshapeValues();
    }
    
    /// <summary>
    /// Tweens every snapshotted key over 0.3 s back to its recorded weight, or to 0 when toZero is
    /// set; keys with no snapshot or missing from the mesh are skipped.
    /// </summary>
    private void ResetToInitialBlendshapeValues(bool toZero = false)
    {
        // Keeps the OnKill path and the direct path from both restoring within one run;
        // SetRandomBlendshape(true) clears the flag.
        if(wasReset) return;
        wasReset = true;
        foreach (var bodyBlendshapeData in randomBlendshapes)
        {
            foreach (var bodyBlendshapePair in bodyBlendshapeData.blendshapesData)
            {
                foreach (var blendshape in bodyBlendshapePair.BlendshapeKeys)
                {
                    int blendShapeIndex = bodyBlendshapePair.Renderer.sharedMesh.GetBlendShapeIndex(blendshape.key);
                    if (blendShapeIndex != -1 && initialBlendshapeValues.ContainsKey(blendshape))
                    {
                        float targetWeight = initialBlendshapeValues[blendshape];
                        DOTween.To(() => bodyBlendshapePair.Renderer.GetBlendShapeWeight(blendShapeIndex),
                                x => bodyBlendshapePair.Renderer.SetBlendShapeWeight(blendShapeIndex, x),
                                toZero ? 0 : targetWeight, 0.3f)
                            .SetEase(Ease.Linear);
                    }
                }
            }
        }
    }
    
    private TweenerCore<float, float, FloatOptions> tweener;

    /// <summary>
    /// One twitch per cycle: pick a random collection and pair, tween each of its keys to a random
    /// share of maxWeight, wait, tween them back to the snapshot, then wait a random interval. Runs
    /// until killed.
    /// </summary>
    private IEnumerator<float> RandomizeBlendshapes()
    {
        if (randomBlendshapes == null) yield break;
        if (randomBlendshapes.Count == 0) yield break;
        while (true)
        {
            // Select a random entry from EmotionBasedBody
            var randomCollection = randomBlendshapes[Random.Range(0, randomBlendshapes.Count)];
            // Random.Range with ints excludes the upper bound, so every index is valid; each
            // collection needs at least one pair or the indexing throws.
            var randomBodyBlendshapePair = randomCollection.blendshapesData[Random.Range(0, randomCollection.blendshapesData.Count)];

            foreach (var blendshape in randomBodyBlendshapePair.BlendshapeKeys)
            {
                int blendShapeIndex = randomBodyBlendshapePair.Renderer.sharedMesh.GetBlendShapeIndex(blendshape.key);
                if (blendShapeIndex != -1)
                {
                    // Example with the defaults: a roll of 50 gives 0.5, so a key with maxWeight
                    // 80 rises to 40 over 0.15 to 0.5 s.
                    float targetValue = Random.Range(minBlendshapeValue, maxBlendshapeValue) / 100f;
                    float targetWeight = blendshape.maxWeight * targetValue;
                    float duration = Random.Range(minBlendshapeDuration, maxBlendshapeDuration);

                    tweener = DOTween.To(() => randomBodyBlendshapePair.Renderer.GetBlendShapeWeight(blendShapeIndex),
                            x => randomBodyBlendshapePair.Renderer.SetBlendShapeWeight(blendShapeIndex, x),
                            targetWeight, duration)
                        .SetEase(Ease.Linear);
                }
            }

            float randomDelay = Random.Range(minBlendshapeDelay, maxBlendshapeDelay);
            yield return Timing.WaitForSeconds(randomDelay);
            
            foreach (var blendshape in randomBodyBlendshapePair.BlendshapeKeys)
            {
                int blendShapeIndex = randomBodyBlendshapePair.Renderer.sharedMesh.GetBlendShapeIndex(blendshape.key);
                // Keys without a snapshot are not returned and keep their twitch weight.
                if (blendShapeIndex != -1 && initialBlendshapeValues.ContainsKey(blendshape))
                {
                    float returnDuration = Random.Range(minBlendshapeDuration, maxBlendshapeDuration);
                    var initialValue = initialBlendshapeValues[blendshape];
                    tweener = DOTween.To(() => randomBodyBlendshapePair.Renderer.GetBlendShapeWeight(blendShapeIndex),
                            x => randomBodyBlendshapePair.Renderer.SetBlendShapeWeight(blendShapeIndex, x),
                            initialValue, returnDuration)
                        .SetEase(Ease.Linear);
                }
            }

            // Random interval
            float randomSingleInterval = Random.Range(minBlendshapeInterval, maxBlendshapeInterval);
            yield return Timing.WaitForSeconds(randomSingleInterval);
        }
    }
    #endregion
    
    /// <summary>
    /// Editor button that appends copies of blendshapeKeysCopier's lipsync keys to every lipsync
    /// pair with the same renderer, in every emotion entry. Pressing it twice appends the keys
    /// twice; RemoveCopy undoes it by key and phoneme.
    /// </summary>
    [Button]
    private void Copy()
    {
        foreach (var lipsyncEmoji in lipsyncData)
        {
            foreach (var blendshape in lipsyncEmoji.blendshapeKeys)
            {
                foreach (var blendshapeNext in blendshapeKeysCopier.blendshapeKeys)
                {
                    if (blendshape.Renderer == blendshapeNext.Renderer)
                    {
                        foreach (var key in blendshapeNext.BlendshapeKeys)
                        {
                            blendshape.BlendshapeKeys.Add(new LipsyncBlendshapeKeys()
                            {
                                key = key.key,
                                maxWeight = key.maxWeight,
                                phoneme = key.phoneme,
                                renderer = blendshapeNext.Renderer
                            });
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebinds renderer references to the SkinnedMeshRenderers under target by GameObject name;
    /// unmatched ones keep their old reference and log a warning. Only renderers and the renderer
    /// fields of lipsyncData, randomBlendshapes and bodyBlendshapeData are rebound; per-key
    /// renderer fields and blendshapePair are not.
    /// </summary>
    public void Migrate(Transform target)
    {
        var targetRenderers = target.GetComponentsInChildren<SkinnedMeshRenderer>();

        // Returns the first match, so duplicate names on the target resolve to the first one
        // found.
        SkinnedMeshRenderer FindRendererInTarget(string name)
        {
            return targetRenderers.FirstOrDefault(u => u.name == name);
        }

        for (int i = 0; i < renderers.Count; i++)
        {
            var renderer = renderers[i];
            var matchingRenderer = FindRendererInTarget(renderer.name);
            if (matchingRenderer != null)
            {
                Debug.Log($"Migrating renderer {renderer.name} to {matchingRenderer.name}");
                renderers[i] = matchingRenderer;
            }
            else
            {
                Debug.LogWarning($"No matching renderer found on target for {renderer.name}");
            }
        }

        foreach (var lipsyncEmoji in lipsyncData)
        {
            foreach (var blendshape in lipsyncEmoji.blendshapeKeys)
            {
                var matchingRenderer = FindRendererInTarget(blendshape.Renderer.name);
                if (matchingRenderer != null)
                {
                    Debug.Log($"Migrating lipsyncData renderer {blendshape.Renderer.name} to {matchingRenderer.name}");
                    blendshape.Renderer = matchingRenderer;
                }
                else
                {
                    Debug.LogWarning($"No matching renderer found on target for lipsyncData renderer {blendshape.Renderer.name}");
                }
            }
        }

        foreach (var randomBlendshapeCollection in randomBlendshapes)
        {
            foreach (var blendshapeData in randomBlendshapeCollection.blendshapesData)
            {
                var matchingRenderer = FindRendererInTarget(blendshapeData.Renderer.name);
                if (matchingRenderer != null)
                {
                    Debug.Log($"Migrating randomBlendshapes renderer {blendshapeData.Renderer.name} to {matchingRenderer.name}");
                    blendshapeData.Renderer = matchingRenderer;
                }
                else
                {
                    Debug.LogWarning($"No matching renderer found on target for randomBlendshapes renderer {blendshapeData.Renderer.name}");
                }
            }
        }

        foreach (var bodyLipsyncEmoji in bodyBlendshapeData)
        {
            foreach (var blendshape in bodyLipsyncEmoji.blendshapeKeys)
            {
                var matchingRenderer = FindRendererInTarget(blendshape.Renderer.name);
                if (matchingRenderer != null)
                {
                    Debug.Log($"Migrating bodyBlendshapeData renderer {blendshape.Renderer.name} to {matchingRenderer.name}");
                    blendshape.Renderer = matchingRenderer;
                }
                else
                {
                    Debug.LogWarning($"No matching renderer found on target for bodyBlendshapeData renderer {blendshape.Renderer.name}");
                }
            }
        }
    }
    
    /// <summary>
    /// Removes every key that matches a copier key on both key and phoneme, for pairs sharing a
    /// renderer with the copier, including matching keys that were there before Copy.
    /// </summary>
    [Button]
    private void RemoveCopy()
    {
        foreach (var lipsyncEmoji in lipsyncData)
        {
            foreach (var blendshape in lipsyncEmoji.blendshapeKeys)
            {
                foreach (var blendshapeNext in blendshapeKeysCopier.blendshapeKeys)
                {
                    if (blendshape.Renderer == blendshapeNext.Renderer)
                    {
                        // Iterates backward so that RemoveAt does not shift items not yet visited.
                        for (int i = blendshape.BlendshapeKeys.Count - 1; i >= 0; i--)
                        {
                            var key = blendshape.BlendshapeKeys[i];
                            foreach (var blendshapeKeysCopier in blendshapeNext.BlendshapeKeys)
                            {
                                if (key.key == blendshapeKeysCopier.key && key.phoneme == blendshapeKeysCopier.phoneme)
                                {
                                    blendshape.BlendshapeKeys.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Source table for the Copy and RemoveCopy buttons; only its renderer pairs are read.
    /// </summary>
    public LipsyncEmoji blendshapeKeysCopier;

    /// <summary>
    /// Editor button that replaces renderers with all child SkinnedMeshRenderers and appends one
    /// empty lipsync entry and one empty body entry with a pair per renderer. Existing entries are
    /// kept, and the new ones list no emotions, so they match nothing until filled in.
    /// </summary>
    [Button]
    public void Setup()
    {
        // GetComponentsInChildren without arguments skips inactive objects.
        renderers = GetComponentsInChildren<SkinnedMeshRenderer>().ToList();
        LipsyncEmoji newLipsyncData = new LipsyncEmoji();
        newLipsyncData.emotions = new List<NewEmotion>();
        newLipsyncData.blendshapeKeys = new List<RendererBlendshapeKeyValuePair>();
        foreach (var renderer in renderers)
        {
            newLipsyncData.blendshapeKeys.Add(new RendererBlendshapeKeyValuePair
            {
                Renderer = renderer,
                BlendshapeKeys = new List<LipsyncBlendshapeKeys>()
            });
        }
        lipsyncData.Add(newLipsyncData);

        EmotionBasedBody emotionBasedBody = new EmotionBasedBody();
        emotionBasedBody.emotions = new List<NewEmotion>();
        emotionBasedBody.blendshapeKeys = new List<BodyBlendshapeKeyValuePair>();
        foreach (var renderer in renderers)
        {
            emotionBasedBody.blendshapeKeys.Add(new BodyBlendshapeKeyValuePair
            {
                Renderer = renderer,
                BlendshapeKeys = new List<BlendshapeKeys>()
            });
        }
        bodyBlendshapeData.Add(emotionBasedBody);
    }

    /// <summary>
    /// Sets the maxWeight of every lipsync key with this phoneme across all emotions; this changes
    /// the configured data, not the current mesh weights.
    /// </summary>
    public void SetTo(string phoneme, float value)
    {
        foreach (var lipsyncEmoji in lipsyncData)
        {
            foreach (var blendshape in lipsyncEmoji.blendshapeKeys)
            {
                foreach (var blendshapeKeysCopier in blendshape.BlendshapeKeys)
                {
                    if (blendshapeKeysCopier.phoneme == phoneme)
                    {
                        blendshapeKeysCopier.maxWeight = value;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Holds a static pose: lipsync components are turned off, and the emotion is applied instantly
    /// and raised to full weight. Each key of the phoneme in entries listing that emotion is then
    /// set to maxWeight times value, so 100 × 0.6 gives 60. Unlike the lookups, this loop has no
    /// Neutral fallback.
    /// </summary>
    public void StartPose(NewEmotion emotion, string phoneme, float value)
    {
        if (dresser)
        {
            dresser.AdjustTraitBlendShape();
        }
        
        SetLipsyncState(false);

        // Zero durations skip tweens, and UpdateBlendshape(1) then writes the full body and
        // injected weights that SetBlendshape left at 0.
        SetBlendshape(emotion, 0, 0, true);
        UpdateBlendshape(1);
        
        foreach (var lipsyncEmoji in lipsyncData)
        {
            foreach (var blendshape in lipsyncEmoji.blendshapeKeys)
            {
                foreach (var blendshapeKeysCopier in blendshape.BlendshapeKeys)
                {
                    if (blendshapeKeysCopier.phoneme == phoneme && lipsyncEmoji.emotions.Contains(emotion))
                    {
                        int blendShapeIndex = blendshape.Renderer.sharedMesh.GetBlendShapeIndex(blendshapeKeysCopier.key);
                        if (blendShapeIndex >= 0)
                        {
                            blendshape.Renderer.SetBlendShapeWeight(blendShapeIndex, blendshapeKeysCopier.maxWeight * value);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Clears the current emotion's keys instantly and re-enables the uLipSync components; it
    /// undoes StartPose.
    /// </summary>
    public void EndPose()
    {
        ResetBlendshape(0, 0, true);
        SetLipsyncState(true);
    }
}
