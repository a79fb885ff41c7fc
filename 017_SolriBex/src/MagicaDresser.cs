/*
 * Dresses a character by attaching equipment to a target avatar and then recomputing the traits
 * that the equipment carries. Skinned meshes inside an equipped object are rebound to the avatar's
 * bones by name. Bones the avatar lacks are grafted in and tracked so they can be removed later.
 * MagicaCloth components receive this character's colliders and the remapped transforms. Stickers
 * either put a texture on the material slots of body-part renderers or swap whole materials, and
 * they switch on matching VFX. After every equip, the blend shape weights, blinking, acts, lipsync
 * and hidden body parts are rebuilt from the TraitBlendShape components of all equipped objects;
 * Init must run before Equip, because Equip needs the bone map and the AddedMesh container.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SolriBex;
using SolriBex.DataManagement;
using SolriBex.DataManagement.Data;
using SolriBex.DataManagement.Enum;
using SolriBex.Utilities;
using MagicaCloth2;
using ZalroVia;
using VelreLin.Extension;
using UnityEngine;

public class MagicaDresser : MonoBehaviour
{
    /// <summary>
    /// Pairs a body part type with its renderer and keeps texture sticker counts per material
    /// index; AddSticker passes this dictionary to SolriBexShaderData.SetStickerTexture, and it
    /// stays null until Reset or AddStickerCount creates it.
    /// </summary>
    [System.Serializable]
    private class SkinnedMeshData
    {
        [SerializeField]
        private BodyPartType partType;

        public BodyPartType PartType => partType;

        [SerializeField]
        private SkinnedMeshRenderer skinnedMeshRenderer;
        public SkinnedMeshRenderer SkinnedMeshRenderer => skinnedMeshRenderer;

        [SerializeField]
        private Dictionary<int, int> textureStickerCount;
        public Dictionary<int, int> TextureStickerCount => textureStickerCount;

        /// <summary>
        /// Leaves partType at its default; InitiateSkinnedMeshDatas builds entries this way because
        /// it collects renderers without knowing their parts.
        /// </summary>
        public SkinnedMeshData(SkinnedMeshRenderer newSkinnedMesh)
        {
            skinnedMeshRenderer = newSkinnedMesh;
        }

        public SkinnedMeshData(BodyPartType bodyPart, SkinnedMeshRenderer newSkinnedMesh)
        {
            partType = bodyPart;
            skinnedMeshRenderer = newSkinnedMesh;
        }

        /// <summary>
        /// InitSticker calls this on every entry so that each one starts with an empty count
        /// dictionary.
        /// </summary>
        public void Reset()
        {
            textureStickerCount = new Dictionary<int, int>();
        }

        /// <summary>
        /// Creates the dictionary if needed, then adds to the count for that index; for example,
        /// AddStickerCount(2, 1) called twice leaves {2: 2}.
        /// </summary>
        public void AddStickerCount(int index, int addedAmount)
        {
            if (textureStickerCount == null)
            {
                textureStickerCount = new Dictionary<int, int>();
            }

            if (textureStickerCount.ContainsKey(index))
            {
                textureStickerCount[index] += addedAmount;
            }
            else
            {
                textureStickerCount[index] = addedAmount;
            }
        }
    }

    /// <summary>
    /// Links a sticker asset to VFX objects; InitVfx hides them in Awake, and CheckStickerVfx shows
    /// them once that sticker has been applied.
    /// </summary>
    [System.Serializable]
    private class StickerVfxData
    {
        public StickerData StickerData;

        [SerializeField]
        private List<GameObject> vfxObjects = new();

        public void ToggleVfx(bool isEnabled)
        {
            foreach (var vfx in vfxObjects)
            {
                vfx.SetActive(isEnabled);
            }
        }
    }
    
    /// <summary>
    /// Maps transform names to the avatar's transforms. Init rebuilds it, Equip adds to it as bones
    /// are grafted, and ResetAttachable removes grafted subtrees from it.
    /// </summary>
    public Dictionary<string, Transform> targetAvatarBoneMap = new();
    public GameObject targetAvatar;
    /// <summary>
    /// Equipment bones grafted onto the avatar because it had no bone of the same name;
    /// ResetAttachable destroys them from newest to oldest.
    /// </summary>
    private List<Transform> bonesToDelete = new();
    /// <summary>
    /// The "AddedMesh" container under the avatar that holds rebound equipment, so that
    /// ResetAttachable can clear all of it at once.
    /// </summary>
    private Transform addedMeshParent;
    /// <summary>
    /// Every ColliderComponent under this object, captured in Init and added to the collider list
    /// of each cloth that gets equipped.
    /// </summary>
    private List<ColliderComponent> colliders;

    [SerializeField]
    private List<SkinnedMeshData> skinnedMeshDatas = new();

    [SerializeField]
    private List<StickerVfxData> stickerVfxDatas = new();

    [SerializeField]
    private SkinnedMeshRenderer blendShapeSkinnedMeshRenderer;
    private Mesh skinnedMesh;
    [SerializeField]
    private MeshRendererMap _meshRendererMap;

    [SerializeField]
    private List<StickerData> stickerUsedAtStart = new();

    public List<GameObject> toUseAtStart;

    /// <summary>
    /// Blend shape name mapped to the weight it had when first read; ResetBlendShapeData writes
    /// these back before the trait changes are applied again.
    /// </summary>
    private Dictionary<string, float> initialBlendShapeValues = new();
    private CharacterBlink blink;
    private CharacterEntity entity;

    /// <summary>
    /// Returns null rather than an empty array when no data entries exist.
    /// </summary>
    public SkinnedMeshRenderer[] SkinnedMeshRenderers
    {
        get
        {
            if (skinnedMeshDatas == null || skinnedMeshDatas.Count == 0)
            {
                Debug.Log("No SkinnedMesh Data found");
                return null;
            }

            return skinnedMeshDatas.Select(a => a.SkinnedMeshRenderer).ToArray();
        }
    }

    /// <summary>
    /// Init must come first, because it builds the bone map and container that Equip uses; equipped
    /// is created here so that AdjustTraitBlendShape has a list to walk even before anything is
    /// equipped.
    /// </summary>
    private void Awake()
    {
        Init();
        InitSkinnedMesh();
        InitSticker();
        InitVfx();

        blink = GetComponent<CharacterBlink>();
        entity = GetComponent<CharacterEntity>();
        equipped = new List<GameObject>();
    }

    /// <summary>
    /// Restores the saved weights, equips each non-null item in toUseAtStart, and leaves the
    /// stickers to the coroutine.
    /// </summary>
    void Start()
    {
        ResetBlendShapeData();

        if (toUseAtStart != null)
        {
            foreach (var item in toUseAtStart)
            {
                if (item)
                {
                    Equip(item);
                }
            }
        }

        StartCoroutine(DelayedStickerEquip());
    }

    /// <summary>
    /// Applies the start stickers after the start equipment, once 0.1 seconds of scaled game time
    /// have passed.
    /// </summary>
    IEnumerator DelayedStickerEquip()
    {
        yield return new WaitForSeconds(.1f);
        foreach (var sticker in stickerUsedAtStart)
        {
            if (sticker)
            {
                AddSticker(sticker);
            }
        }
    }

    /// <summary>
    /// Reads each blend shape's name from the mesh and its current weight from the renderer; if two
    /// shapes share a name, the later index overwrites the earlier one. Nothing is saved unless
    /// both the renderer and the mesh are set.
    /// </summary>
    void SaveInitialBlendShapeValues()
    {
        if (blendShapeSkinnedMeshRenderer != null && skinnedMesh != null)
        {
            int blendShapeCount = skinnedMesh.blendShapeCount;

            for (int i = 0; i < blendShapeCount; i++)
            {
                string blendShapeName = skinnedMesh.GetBlendShapeName(i);
                float initialValue = blendShapeSkinnedMeshRenderer.GetBlendShapeWeight(i);
                initialBlendShapeValues[blendShapeName] = initialValue;
            }
        }
    }

    /// <summary>
    /// targetAvatar must be assigned, because it is dereferenced directly. GetComponentsInChildren
    /// includes the avatar root itself, and when names repeat, the first transform found is kept
    /// and the others are only logged.
    /// </summary>
    void Init()
    {
        bonesToDelete = new List<Transform>();
        targetAvatarBoneMap = new();
        // Initialize the mappings for existing bones in the target avatar
        foreach (var transform in targetAvatar.GetComponentsInChildren<Transform>())
        {
            if (!targetAvatarBoneMap.ContainsKey(transform.name))
                targetAvatarBoneMap.Add(transform.name, transform);
            else
            {
                Debug.Log("Duplicate bone name :" + transform.name);
            }
        }

        colliders = GetComponentsInChildren<ColliderComponent>().ToList();

        // The container is created only once and placed at identity under the avatar, so children
        // keep their avatar-relative placement.
        if (!addedMeshParent)
        {
            addedMeshParent = new GameObject("AddedMesh").transform;
            addedMeshParent.SetParent(targetAvatar.transform);
            addedMeshParent.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        }
    }

    /// <summary>
    /// The shared mesh has to be cached before the weights are saved, because
    /// SaveInitialBlendShapeValues does nothing without it.
    /// </summary>
    void InitSkinnedMesh()
    {
        if (blendShapeSkinnedMeshRenderer != null)
        {
            skinnedMesh = blendShapeSkinnedMeshRenderer.sharedMesh;
        }
        SaveInitialBlendShapeValues();
    }

    /// <summary>
    /// Gives every data entry an empty sticker-count dictionary, and returns early when there are
    /// no entries.
    /// </summary>
    void InitSticker()
    {
        Debug.Log("InitStickers() >>> START");

        if (skinnedMeshDatas.Count <= 0)
        {
            Debug.Log("InitStickers() >> skinnedMeshDatas.Count == 0 >> CANCELLED");
            return;
        }

        foreach (var item in skinnedMeshDatas)
        {
            item.Reset();
        }
        Shader defaultShader = skinnedMeshDatas[0].SkinnedMeshRenderer.material.shader;

        Debug.Log("InitStickers() >>> END");
    }

    /// <summary>
    /// Hides every sticker's VFX until AddSticker applies that sticker.
    /// </summary>
    void InitVfx()
    {
        foreach (var stickerVfx in stickerVfxDatas)
        {
            stickerVfx.ToggleVfx(false);
        }
    }

    /// <summary>
    /// First clears the AddedMesh container, then goes through the grafted bones from newest to
    /// oldest. For each bone, it drops the map entries for that bone and all its descendants
    /// (IsChildOf is also true for the bone itself) and then destroys it. Anchored objects are
    /// parented to avatar bones rather than to AddedMesh, so they are not cleared this way.
    /// </summary>
    public void ResetAttachable()
    {
        addedMeshParent.DestroyAllChild();

        for (int boneIndex = bonesToDelete.Count - 1; boneIndex >= 0; boneIndex--)
        {
            Transform t = bonesToDelete[boneIndex];
            if (t)
            {
                // The keys are copied with ToList before any removal, so the dictionary is never
                // changed while it is being enumerated; entries whose transform is already
                // destroyed fail the pair.Value check and stay in the map.
                foreach (var key in targetAvatarBoneMap.Where(pair => pair.Value && pair.Value.IsChildOf(t)).Select(pair => pair.Key).ToList())
                {
                    targetAvatarBoneMap.Remove(key);
                }
                Destroy(t.gameObject);
            }
        }
        equipped = new List<GameObject>();
        bonesToDelete = new List<Transform>();
    }

    /// <summary>
    /// Rebuilds the bone map, restores the start weights, and then equips each prefab in the order
    /// given.
    /// </summary>
    public void TryEquipInEditMode(GameObject[] equipPrefabs)
    {
        Init();
        ResetBlendShapeData();
        foreach (var prefab in equipPrefabs)
            Equip(prefab);
    }

    /// <summary>
    /// Replaces the data with one entry per SkinnedMeshRenderer found under this object;
    /// GetComponentsInChildren without arguments skips inactive objects, and the part types of the
    /// new entries stay unset.
    /// </summary>
    public void InitiateSkinnedMeshDatas()
    {
        Debug.Log("InitiateSkinnedMeshDatas");
        skinnedMeshDatas.Clear();
        SkinnedMeshRenderer[] skinnedMeshes = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();

        Debug.Log(string.Format("skinnedMeshes.Length: {0}", skinnedMeshes.Length));

        foreach (var smr in skinnedMeshes)
        {
            skinnedMeshDatas.Add(new SkinnedMeshData(smr));
        }
    }

    void SetupMaterial(List<Renderer> renderers)
    {

    }

    List<GameObject> equipped;

    /// <summary>
    /// Returns the attached object, or null when the prefab or avatar is missing or an anchor
    /// cannot be found. An object with a ComponentAsset and an anchor is just parented to the named
    /// bone. Any other object has its cloths, skinned meshes and colliders rebound to the avatar
    /// and is then placed under AddedMesh.
    /// </summary>
    public GameObject Equip(GameObject equipPrefab)
    {
        // Recursively recreates the chain of unmapped ancestors as empty objects with the same
        // names and local poses, stopping at the nearest ancestor whose name is mapped; each new
        // object is registered in the map. For example, if HairRoot is unmapped and its parent
        // Head is mapped, a new HairRoot is created under the avatar's Head. If no ancestor is
        // mapped, the topmost new object has no parent.
        Transform CreateMissingParentHierarchy(Transform originalParent)
        {
            if (targetAvatarBoneMap.TryGetValue(originalParent.name, out var existingTransform))
            {
                return existingTransform;
            }

            GameObject newParentObject = new GameObject(originalParent.name);
            Debug.Log("Adding transform: " + newParentObject.name);
            Transform newParent = newParentObject.transform;
            if (originalParent.parent != null)
            {
                Transform newGrandParent = CreateMissingParentHierarchy(originalParent.parent);
                newParent.parent = newGrandParent;
            }

            newParent.localPosition = originalParent.localPosition;
            newParent.localRotation = originalParent.localRotation;
            newParent.localScale = originalParent.localScale;
            targetAvatarBoneMap[originalParent.name] = newParent;
            return newParent;
        }

        if (equipPrefab == null || targetAvatar == null) return null;

        if (equipped == null)
        {
            equipped = new List<GameObject>();
        }

        GameObject added;
        // A prefab asset is not part of a loaded scene, so its scene reports no root objects and
        // it gets instantiated under the avatar. An object already in the scene is moved under the
        // avatar with its local pose kept.
        var scene = equipPrefab.scene;

        // Check if the provided GameObject is a prefab instance in the scene
        if (scene.rootCount == 0)
        {
            // It's a Prefab, it needs to be Instantiated
            added = Instantiate(equipPrefab, targetAvatar.transform);
        }
        else
        {
            // It's in the scene, it doesn't need to be instantiated
            added = equipPrefab;
            added.transform.SetParent(targetAvatar.transform, false);
        }
        
        List<Renderer> renderers = added.GetComponentsInChildren<Renderer>().ToList();
        SetupMaterial(renderers);

        // Added before the anchor check; an anchor failure removes the entry again.
        equipped.Add(added);

        // Any sticker override is applied before the anchor check, so it stays applied even if the
        // object is later rejected.
        ComponentAsset attachable = added.GetComponent<ComponentAsset>();
        if (attachable)
        {
            if (attachable.StickerDataOverride)
            {
                AddSticker(attachable.StickerDataOverride);
            }

            if (attachable.AnchorType != AnchorType.None)
            {
                // "(Clone)" is stripped so that the name matches the avatar's hierarchy; the
                // search is a case-insensitive depth-first search under the avatar.
                string anchorName = attachable.GetAnchorName();
                anchorName = anchorName.Replace("(Clone)", "");

                // If no matching bone is found, the object is removed from equipped and destroyed
                // (even when it was a scene object that was passed in), the failure is reported
                // through Reporter, and null is returned.
                Transform parentBone = CheckForAssetRoot(targetAvatar.transform, anchorName);
                if (!parentBone)
                {
                    Debug.LogWarning(added.name + "no found in the Character hierarchy.. Destroying the object");
                    Reporter.AddNFTFailed(added.name + " => no found in the Character hierarchy");
                    equipped.Remove(added);
                    Destroy(added);
                    return null;
                }

                // Anchored objects skip all the bone, cloth and collider rebinding below, and
                // their traits are recomputed right away.
                added.transform.parent = parentBone;
                added.transform.Reset();
                AdjustTraitBlendShape();
                return added;
            }
        }


        // Find all MagicaCloth components within the added object
        List<MagicaCloth> clothsWithinAdded = new(added.GetComponentsInChildren<MagicaCloth>());
        // All these component lists are gathered before any reparenting, because later steps move
        // renderers and colliders out from under added.
        List<ColliderComponent> collidersWithinAdded = new(added.GetComponentsInChildren<ColliderComponent>());

        List<SkinnedMeshRenderer> skinnedMeshes = new(added.GetComponentsInChildren<SkinnedMeshRenderer>());
        List<MeshRenderer> meshRenderers = new(added.GetComponentsInChildren<MeshRenderer>());

        // Each cloth gets this character's colliders added to its serialized collider list, and
        // SetParameterChange marks the data as changed. DisableAutoBuild then holds off the build,
        // so that BuildAndRun below runs only after ReplaceTransform has pointed the cloth at the
        // avatar's transforms.
        foreach (var cloth in clothsWithinAdded)
        {
            var c = cloth.SerializeData;
            if (c != null)
            {
                foreach (var c1 in colliders)
                {
                    if (c1)
                    {
                        c.colliderCollisionConstraint.colliderList.Add(c1);
                    }
                }
                cloth.SetParameterChange();
            }

            cloth.Initialize();
            cloth.DisableAutoBuild();
        }

        // Process SkinnedMeshRenderers
        foreach (SkinnedMeshRenderer smr in skinnedMeshes)
        {
            // Update Bones
            Transform[] updatedBones = new Transform[smr.bones.Length];

            // The bones array is rebuilt in full and assigned back afterwards;
            // SkinnedMeshRenderer.bones returns a copy, so writing to its elements would not reach
            // the renderer.
            for (int i = 0; i < smr.bones.Length; i++)
            {
                // If the avatar has a bone with the same name, that bone is used. Otherwise the
                // equipment's own bone is kept and grafted into the avatar. For example, with
                // bones [Hips, Spine, Tail] where only Tail is unmapped, the result is [avatar
                // Hips, avatar Spine, Tail], with Tail moved under the avatar's transform named
                // like its parent.
                var bone = smr.bones[i];
                // Check if a corresponding transform exists in the target avatar
                if (!targetAvatarBoneMap.TryGetValue(bone.name, out updatedBones[i]))
                {
                    //Save the transform that we will use for the new transform
                    var localPosition = bone.localPosition;
                    var localScale = bone.localScale;
                    var localRotation = bone.localRotation;

                    //Replace the reference to the missing transform with the original
                    updatedBones[i] = bone;
                    // The bone is registered before its parent is looked up, so later bones in the
                    // same array whose parent is this bone find it in the map.
                    targetAvatarBoneMap[bone.name] = bone;
                    // The parent setter keeps the world pose, which is why the local values saved
                    // above are written back afterwards.
                    if (bone.parent != null && targetAvatarBoneMap.TryGetValue(bone.parent.name, out var parentTransform))
                    {
                        //If the targetAvatar has the parent, replace the transform's parent
                        bone.parent = parentTransform;
                    }
                    else if (bone.parent != null)
                    {
                        //If the targetAvatar does not have the parent, deep copy and assign
                        var deepCopiedMissingParent = CreateMissingParentHierarchy(bone.parent);
                        bone.parent = deepCopiedMissingParent;
                    }

                    //Reapply the saved transform
                    bone.localPosition = localPosition;
                    bone.localScale = localScale;
                    bone.localRotation = localRotation;
                    // Recorded so that ResetAttachable can destroy this bone; ancestors created by
                    // CreateMissingParentHierarchy are not added to this list.
                    bonesToDelete.Add(bone);
                }
            }

            smr.bones = updatedBones;

            // Update Root Bone
            if (smr.rootBone != null && targetAvatarBoneMap.TryGetValue(smr.rootBone.name, out var newRootBone))
            {
                // A root bone whose name is not mapped is left as it is.
                smr.rootBone = newRootBone;
            }

            // The renderer is moved under AddedMesh at once; further down it is moved back under
            // added after added itself has been placed in AddedMesh.
            smr.transform.SetParent(addedMeshParent);
        }

        // ReplaceTransform matches the cloth's transforms against the avatar by name, using the
        // map that now also contains the grafted bones.
        foreach (var cloth in clothsWithinAdded)
        {
            cloth.ReplaceTransform(targetAvatarBoneMap);
        }
        foreach (var collider in collidersWithinAdded)
        {
            //UpdateReferences
            Transform parentTransform = collider.transform.parent;
            // A collider whose parent's name is mapped is moved under the avatar's transform of
            // that name, with its local position and rotation restored; its scale is not
            // reapplied.
            if (parentTransform != null && targetAvatarBoneMap.TryGetValue((parentTransform).name, out var newParentTransform))
            {
                Vector3 localPosition = collider.transform.localPosition;
                Quaternion localRotation = collider.transform.localRotation;

                collider.transform.SetParent(newParentTransform);
                collider.transform.localPosition = localPosition;
                collider.transform.localRotation = localRotation;
            }
        }

        // The cloths are built only now, after their transforms and colliders point at the avatar.
        foreach (var cloth in clothsWithinAdded)
        {
            cloth.BuildAndRun();
        }

        // added is placed under AddedMesh, and then its renderers are put back inside it, so that
        // clearing AddedMesh removes everything together.
        added.transform.SetParent(addedMeshParent);

        // Parent all MeshRenderers under the added
        foreach (MeshRenderer mr in meshRenderers)
        {
            mr.transform.SetParent(added.transform);
        }
        foreach (var smr in skinnedMeshes)
        {
            smr.transform.SetParent(added.transform);
        }
        // Traits are recomputed from all equipped objects after each equip.
        AdjustTraitBlendShape();
        return added;
    }

    /// <summary>
    /// Searches only below root, never matching root itself.
    /// </summary>
    private Transform CheckForAssetRoot(Transform root, string baseName)
    {
        return CheckForChildName(root, baseName);
    }

    /// <summary>
    /// Pre-order depth-first search with a case-insensitive ordinal name comparison: each child is
    /// checked before its descendants, and those before the later siblings. The first match wins,
    /// and null means no match was found.
    /// </summary>
    private Transform CheckForChildName(Transform parent, string baseName)
    {
        foreach (Transform child in parent)
        {
            if (string.Equals(child.gameObject.name, baseName, System.StringComparison.OrdinalIgnoreCase))
            {
                return child;
            }
            Transform t = CheckForChildName(child, baseName);
            if (t)
                return t;
        }

        return null;
    }

    /// <summary>
    /// Appends without checking for duplicates; lookups by part name in AddSticker take the first
    /// entry that matches.
    /// </summary>
    public void AddSkinnedMeshData(BodyPartType bodyPart, SkinnedMeshRenderer smr)
    {
        skinnedMeshDatas.Add(new SkinnedMeshData(bodyPart, smr));
    }


    /// <summary>
    /// Uses the first VFX entry whose sticker equals the given one, and does nothing when there is
    /// none.
    /// </summary>
    void CheckStickerVfx(StickerData stickerData)
    {
        var stickerVfx  = stickerVfxDatas.Find(match => match.StickerData == stickerData);
        stickerVfx?.ToggleVfx(true);
    }

    public void AddSticker(StickerData stickerData)
    {
        // stickerData must be non-null, because its parameters are read right away.
        Debug.Log("MagicaDresser.AddSticker(x" + stickerData.StickerParameters.Count.ToString() + ") >> START");

        if (skinnedMeshDatas.Count <= 0)
        {
            Debug.LogError("MagicaDresser.AddSticker(): No SkinnedMeshRenderer to be Added with Sticker >> CANCELLED");
            return;
        }
        
        // Every target of every parameter is handled on its own: a missing part or renderer is
        // logged, reported and skipped, and the rest still get applied. The VFX is shown at the
        // end even if every target failed.
        foreach (var stickerParameter in stickerData.StickerParameters)
        {
            foreach (var stickerMeshIndex in stickerParameter.StickerMeshIndices)
            {
                // Parts are matched by name, and the first matching entry is used.
                SkinnedMeshData foundData = skinnedMeshDatas.Find(data => data.PartType.name == stickerMeshIndex.BodyPartType.name);

                if (foundData == null)
                {
                    Debug.LogError("No mesh found for "+stickerMeshIndex.BodyPartType.name);
                    Reporter.AddNFTFailed("No mesh found for " + stickerMeshIndex.BodyPartType.name);
                    continue;
                }
                
                SkinnedMeshRenderer smr = foundData.SkinnedMeshRenderer;

                if (smr == null)
                {
                    Debug.LogError("Cannot find the right SkinnedMeshRenderer");
                    Reporter.AddNFTFailed("Cannot find the right SkinnedMeshRenderer");
                    continue;
                }

                switch (stickerParameter.StickerType)
                {
                    // Texture stickers are handed to the shader helper, together with this part's
                    // per-slot sticker counts.
                    case StickerType.Texture:
                    {
                        SolriBexShaderData.SetStickerTexture(smr.materials, stickerMeshIndex.MaterialIndex, 
                            stickerParameter.StickerTexture, foundData.TextureStickerCount);
                        break;
                    }
                    case StickerType.Material:
                        // renderer.materials returns a copy of the array, so the slot is replaced
                        // in the copy and the whole array is assigned back; a MaterialIndex
                        // outside the array throws. Sticker types other than these two are
                        // ignored.
                        var sharedMat = smr.materials;
                        sharedMat[stickerMeshIndex.MaterialIndex] = stickerParameter.StickerMaterial;
                        smr.materials = sharedMat;
                        break;
                    default:
                        break;
                }
            }
        }

        Debug.Log("MagicaDresser.AddSticker(x" + stickerData.StickerParameters.Count.ToString() + ") >> END");

        CheckStickerVfx(stickerData);
    }
    /// <summary>
    /// Writes each saved weight back by name, and does nothing if the renderer or mesh is missing.
    /// </summary>
    void ResetBlendShapeData()
    {
        //RESET TO INITIAL VALUE
        if (blendShapeSkinnedMeshRenderer == null || skinnedMesh == null)
        {
            return;
        }
        foreach (var item in initialBlendShapeValues)
        {
            SetBlendShapeWeight(item.Key, item.Value);
        }
    }

    /// <summary>
    /// Activates or deactivates the object of every non-null body part renderer.
    /// </summary>
    void SetActiveBodyParts(bool val)
    {
        foreach (var item in skinnedMeshDatas)
        {
            if (item.SkinnedMeshRenderer != null)
            {
                item.SkinnedMeshRenderer.gameObject.SetActive(val);
            }
        }
    }



    /// <summary>
    /// Rebuilds every trait effect from scratch, using all objects in equipped. It restores the
    /// weights, shows every body part, and switches blinking back on. Then it resets the acts to
    /// their defaults before applying the combined custom acts and skipped animations, so that
    /// traits from removed objects stop applying. Without a blend shape renderer or mesh it returns
    /// before doing any of this.
    /// </summary>
    public void AdjustTraitBlendShape()
    {
        // Rereads the shared mesh; the initial weights are saved only when none exist yet.
        if (blendShapeSkinnedMeshRenderer != null)
        {
            skinnedMesh = blendShapeSkinnedMeshRenderer.sharedMesh;
        }
        if (initialBlendShapeValues.Count == 0)
        {
            SaveInitialBlendShapeValues();
        }

        if (blendShapeSkinnedMeshRenderer == null || skinnedMesh == null)
        {
            return;
        }

        ResetBlendShapeData();
        SetActiveBodyParts(true);
        
        if (blink)
        {
            blink.enabled = true;
        }

        // The acts and skipped animations of all equipped traits are combined and applied only
        // when a CharacterEntity exists.
        List<NewEmotionRuleSO> customActs = new List<NewEmotionRuleSO>();
        List<AnimationClip> skippedAnimations = new List<AnimationClip>();
        if (entity)
        {
            entity.BodyControl.ResetActsToDefault();
            foreach (var eq in equipped)
            {
                if (eq.TryGetComponent<TraitBlendShape>(out TraitBlendShape traitBShape))
                {
                    customActs.AddRange(traitBShape.CustomActs);
                    skippedAnimations.AddRange(traitBShape.SkippedAnimations);
                }
            }
            entity.BodyControl.UpdateTemporaryActs(customActs);
            entity.BodyControl.SetSkippedAnimations(skippedAnimations);
        }

        // Blinking is turned off if any equipped trait asks for it, and the hidden parts are the
        // union of every trait's list.
        bool disableBlink = false;
        List<BodyPartType> disabledParts = new List<BodyPartType>();
        foreach (var eq in equipped)
        {
            if (eq.TryGetComponent<TraitBlendShape>(out var traitBShape))
            {
                if (traitBShape.BlendshapeData != null)
                {
                    if (entity?.characterBlendshape)
                    {
                        foreach (var bShapeName in traitBShape.BlendshapeData.shapes)
                        {
                            entity?.characterBlendshape.AddBodyDefaultBlendshape(bShapeName);
                        }
                    }
                }
                if (traitBShape.DisableBlink)
                {
                    disableBlink = true;
                }

                disabledParts.AddRange(traitBShape.DisabledParts);
            }
        }
        
        // Only traits that carry lipsync data are passed on, and an empty list is still sent when
        // there are none.
        List<TraitBlendShape> customLipsyncsData = new List<TraitBlendShape>();
        foreach (var eq in equipped)
        {
            if (eq.TryGetComponent<TraitBlendShape>(out var traitBShape) && traitBShape.LipsyncData.Count > 0)
            {
                customLipsyncsData.Add(traitBShape);
            }
        }
        if (entity && entity.characterBlendshape)
        {
            entity?.characterBlendshape.SetupOverrideLipsync(customLipsyncsData);
        }
        else
        {
            Debug.LogWarning("Loaded entity (" + gameObject.name + ") has not blendshape.");
        }

        // Blinking was switched on at the start of this method, so it is switched off again here
        // when a trait requests it; BlinkDisabledByTraits then records the combined flag.
        if (disableBlink)
        {
            Debug.Log("Blink is disabled.");
            if (blink)
            {
                blink.enabled = false;
            }
        }

        if (blink)
        {
            blink.BlinkDisabledByTraits = disableBlink;
        }

        if (disabledParts.Count > 0)
        {
            Debug.Log("Disabled body parts: " + string.Join(", ", disabledParts));
            foreach (var x in disabledParts)
            {
                // Parts are compared by name, and every data entry with that name is hidden,
                // including duplicates.
                var partMesh = skinnedMeshDatas.FindAll(b => b.PartType.name.ToString() == x.name.ToString());
                if (partMesh != null && partMesh.Count > 0)
                {
                    foreach (var pMesh in partMesh)
                    {
                        pMesh.SkinnedMeshRenderer.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

   /// <summary>
   /// Sets the weight whenever it differs from the current weight, raising or lowering it.
   /// </summary>
   void SetBlendShapeWeight(string blendShapeName, float weight)
    {
        // Callers check skinnedMesh before calling, so only the renderer is checked here.
        if (blendShapeSkinnedMeshRenderer == null)
        {
            return;
        }

        // The index comes from the cached shared mesh; a name that is not in it gives -1 and only
        // logs a warning.
        int blendShapeIndex = skinnedMesh.GetBlendShapeIndex(blendShapeName);
        if (blendShapeIndex >= 0)
        {
            if (blendShapeSkinnedMeshRenderer.GetBlendShapeWeight(blendShapeIndex) != weight)
            {
                blendShapeSkinnedMeshRenderer.SetBlendShapeWeight(blendShapeIndex, weight);
            }
        }
        else
        {
            Debug.LogWarning("BlendShape with name " + blendShapeName + " not found.");
        }
    }
}
