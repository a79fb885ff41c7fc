using System;
using System.Collections.Generic;
using MagicaCloth2;
using VelreLin.Extension;
using VelreLin.Runtime;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;
using SuperOverride = SolriBex.DataManagement.Enum.SuperOverride;
using AnchorType = SolriBex.DataManagement.Enum.AnchorType;
using TraitType = SolriBex.DataManagement.Enum.TraitType;

namespace SolriBex
{
    public class ComponentAsset : MonoBehaviour
    {
        public Func<SkinnedMeshRenderer[]> OnGetBodySkinnedMeshes;
        public Func<GameObject> OnGetBodyRoot;

        [Header("==== Prefab Structure ====")]
        [SerializeField] private GameObject goGraphicRoot;
        [SerializeField] private GameObject goVfxRoot;
        [SerializeField] private GameObject goPhysicRoot;

        [Header("==== Local Setting ====")]
        [SerializeField] DataManagement.Data.AmbienceData ambienceDataOverride;
        [SerializeField] private VolumeProfile volumeProfileOverride;
        [SerializeField] private StickerData stickerDataOverride;
        [SerializeField] private TextAsset versioning;

        [Header("==== Constraints ====")]
        [SerializeField] private Transform[] constraintBonesToBodySkeleton;

        [Header("==== DEBUG ONLY (do NOT edit) ====")]
        [SerializeField] private AnchorType anchorType;
        [SerializeField] private TraitType traitType;
        [SerializeField] private SuperOverride superOverride;
        [SerializeField] private bool isbody;

        [Header("==== VelreLin Zone for Sandbox ====")]
        [SerializeField] private bool useVelreLinMode;
        [SerializeField] private bool initializeOnStart;
        [SerializeField] private ComponentAsset bodyAsset;

        [Header("==== For Runtime Debug Only ====")]
        [SerializeField] private SkinnedMeshRenderer[] selfSkinnedMeshes;
        [SerializeField] private SkinnedMeshRenderer[] bodySkinnedMeshes;
        [SerializeField] private ComponentAssetPhysic assetPhysic;
        [SerializeField] private ComponentAssetVfx assetVfx;
        [SerializeField] private ComponentAssetSuperOverride assetSuperOverride;

        private void Start()
        {
        }

        public void Init()
        {
            assetSuperOverride = gameObject.GetComponentInChildren<ComponentAssetSuperOverride>(true);
            if (assetSuperOverride) assetSuperOverride.Init();
            selfSkinnedMeshes = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            bodySkinnedMeshes = OnGetBodySkinnedMeshes?.Invoke();
            ConstraintBoneToBodySkeleton();
        }

        public void SetGraphicRoot(GameObject go)
        {
            goGraphicRoot = go;
        }

        public void SetPhysicRoot(GameObject go)
        {
            goPhysicRoot = go;
        }

        public void SetVfxRoot(GameObject go)
        {
            goVfxRoot = go;
        }

        public SkinnedMeshRenderer[] GetSkinnedMeshes()
        {
            return selfSkinnedMeshes;
        }

        public VolumeProfile GetVolumeProfileOverride()
        {
            return volumeProfileOverride;
        }

        public DataManagement.Data.AmbienceData GetAmbienceDataOverride()
        {
            return ambienceDataOverride;
        }

        public void SetAmbienceDataOverride(DataManagement.Data.AmbienceData data)
        {
            ambienceDataOverride = data;
        }

        public void ForceSuperOverrides(List<SuperOverride> superOverrides)
        {
            assetSuperOverride?.ForceSuperOverrides(superOverrides);
        }

        // GetterSetter
        public string Versioning => versioning ? versioning.text : "";

        public DataManagement.Enum.TraitType TraitType
        {
            get => traitType;
            set => traitType = value;
        }

        public AnchorType AnchorType
        {
            get => anchorType;
            set => anchorType = value;
        }

        public SuperOverride SuperOverride
        {
            get => superOverride;
            set => superOverride = value;
        }

        public bool IsBody
        {
            get => isbody;
            set => isbody = value;
        }

        public StickerData StickerDataOverride
        {
            get => stickerDataOverride;
            set => stickerDataOverride = value;
        }

        public string GetAnchorName()
        {
            return anchorType switch
            {
                AnchorType.None => null,
                AnchorType.OriginalName => gameObject.name,
                _ => $"Loc_{anchorType}"
            };
        }

        public Transform GetAnchorTransform(string anchorName)
        {
            return transform.FindTransformExactName(anchorName);
        }

        public void Destroy()
        {
            DestroyInDepth();
        }

        public void PhysicInit()
        {
            if (!goPhysicRoot) return;
            assetPhysic = goPhysicRoot.GetComponent<ComponentAssetPhysic>();
            if (!assetPhysic) return;
            assetPhysic.OnGetBodyRoot = OnGetBodyRoot;
            assetPhysic.Init();
        }

        public ColliderComponent[] GetMagicaClothColliders()
        {
            if (!assetPhysic)
            {
                PhysicInit();
                if (!assetPhysic)
                {
                    Debug.LogError($"{gameObject.name}GetMagicaClothColliders(): Physic no found;");
                    return null;
                }
            }

            return assetPhysic.GetMagicaClothColliders();
        }

        public void AssignMagicaClothColliders(List<ColliderComponent> colliders)
        {
            assetPhysic?.AssignMagicaClothColliders(colliders);
        }

        public void RemoveIgnoreColliders()
        {
            assetPhysic?.RemoveIgnoreColliders();
        }

        private void ConstraintBoneToBodySkeleton()
        {
            foreach (var bone in constraintBonesToBodySkeleton)
            {
                if (!bone)
                {
                    Debug.LogWarning(gameObject.name + " : Empty slot detected in constraintBonesToBodySkeleton");
                    continue;
                }

                GameObject found = null;

                foreach (var smr in bodySkinnedMeshes)
                {
                    found = smr.gameObject.Find(bone.gameObject.name, true);
                    if (found) break;
                }

                if (found)
                    bone.gameObject.AddComponent<ComponentAssetConstraint>().SetTarget(found.transform);
            }
        }

        public List<string> GetBlendShapes(SkinnedMeshRenderer smr)
        {
            if (smr == null) return null;

            var list = new List<string>();

            if (!smr) Debug.LogError("No skinned Mesh found");

            for (var i = 0; i < smr.sharedMesh.blendShapeCount; i++)
                list.Add(smr.sharedMesh.GetBlendShapeName(i));

            return list;
        }

        public Dictionary<string, float> GetBlendShapeOverrideData()
        {
            var table = gameObject.GetComponent<TraitBlendShape>();

            if (table == null)
            {
                Debug.Log(
                    $"{gameObject.name}GetBlendShapeOverrideData(): TraitBlendShape no found on {gameObject.name};");
                return null;
            }

            if (table.BlendshapeData == null)
            {
                Debug.Log(
                    $"{gameObject.name}GetBlendShapeOverrideData(): BlendshapeData no found on {gameObject.name};");
                return null;
            }

            Debug.Log($"{gameObject.name}GetBlendShapeOverrideData(): BlendshapeData no found on {gameObject.name};");
            return table.BlendshapeData.BlendShapeWeights;
        }

        public void VfxInit()
        {
            assetVfx = gameObject.GetComponentInChildren<ComponentAssetVfx>(true);
            if (!assetVfx) return;
            assetVfx.OnGetBodySkinnedMeshes = OnGetBodySkinnedMeshes;
            assetVfx.Init();
        }

        private void UseVelreLinMode()
        {
            if (!initializeOnStart) return;

            Init();

            if (bodyAsset)
            {
                OnGetBodyRoot = () => bodyAsset.gameObject;

                var colliders = new List<ColliderComponent>();

                colliders.AddRange(bodyAsset.GetMagicaClothColliders());

                var bodyAssets = bodyAsset.GetComponentsInChildren<ComponentAsset>(true);
                foreach (var subAsset in bodyAssets)
                    colliders.AddRange(subAsset.GetMagicaClothColliders());

                if (colliders == null || colliders.Count == 0)
                {
                    Debug.Log($"InitPhysic(): no collider found on bodyAsset ({bodyAsset.gameObject.name});");
                    return;
                }

                AssignMagicaClothColliders(colliders);
            }
        }

        private void DestroyInDepth()
        {
            var name = $"{gameObject.name}.DestroyInDepth(): ";
            var renderers = gameObject.GetComponentsInChildren<Renderer>(true);

            foreach (var rend in renderers)
            foreach (var material in rend.materials)
                DestroyImmediate(material);

            Destroy(gameObject);
            Destroy(this);
        }
    }
}
