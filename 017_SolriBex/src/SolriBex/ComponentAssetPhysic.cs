/*
 * Attaches a physics prefab part to a body model and routes colliders to its cloth simulations.
 * Init first wraps every MagicaCloth under this object, including inactive ones, in a
 * ComponentAssetMagicaCloth. It then asks OnGetBodyRoot for the body root, moves each sub-root
 * under the body object whose name matches, and enables the wrappers. The clothes list and
 * goBodyRoot gathered in Init are the shared state that the collider get, assign and remove calls
 * work on. OnGetBodyRoot must therefore be set before Init.
 */
using System;
using System.Collections.Generic;
using MagicaCloth2;
using VelreLin.Extension;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SolriBex
{
    public class ComponentAssetPhysic : MonoBehaviour
    {
        /// <summary>
        /// Removed from a sub-root's name to get the body object it follows, e.g. "physic_to_Spine"
        /// becomes "Spine". Replace strips every occurrence, not only a leading one.
        /// </summary>
        private const string PREFIX = "physic_to_";

        public Func<GameObject> OnGetBodyRoot;

        /// <summary>
        /// Objects that get reparented onto the body. Empty slots are logged and skipped.
        /// </summary>
        [SerializeField] private GameObject[] subRoots;

        [Header("===== DEBUG ONLY ! =====")]
        [SerializeField] private GameObject goBodyRoot;
        private List<ComponentAssetMagicaCloth> clothes = new();


        public void Init()
        {
            Debug.Log("ComponentAssetPhysic.Init()");
            // The cloth wrappers are collected before the body-root checks. So even when Init
            // stops early, the clothes list is filled and collider assignment still reaches the
            // cloths.
            MagicaClothInit();
            if (OnGetBodyRoot == null)
            {
                DebugLog("Init(): Not initialized properly. Process aborded.", true);
                return;
            }

            // Stored for GetMagicaClothColliders and for the DebugLog prefix.
            goBodyRoot = OnGetBodyRoot.Invoke();
            if (!goBodyRoot)
            {
                DebugLog("Init(): goModelRoot is null. Physic Initialization cancelled.", true);
                return;
            }

            AssignColliderToModel(goBodyRoot);
            SetEnablePhysicAssets(goBodyRoot, true);
        }

        private void MagicaClothInit()
        {
            var clothArray = gameObject.GetComponentsInChildren<MagicaCloth>(true);
            foreach (var cloth in clothArray)
            {
                // An existing wrapper is reused, so a prefab that already carries one keeps its
                // inspector settings, such as its ignore names.
                var clothComponent = cloth.GetComponent<ComponentAssetMagicaCloth>();
                if (!clothComponent)
                    clothComponent = cloth.gameObject.AddComponent<ComponentAssetMagicaCloth>();

                clothComponent.Init();
                clothes.Add(clothComponent);
            }
        }

        private void AssignColliderToModel(GameObject goModelRoot)
        {
            foreach (var root in subRoots)
            {
                var traRoot = root ? root.transform : null;
                if (!traRoot)
                {
                    DebugLog("ComponentAssetPhyic: Empty SubRoot slot found.", true);
                    continue;
                }

                // The target name is looked up under the body root with the Find extension. When
                // nothing matches, an error is logged and the sub-root stays where it was.
                var targetName = traRoot.gameObject.name.Replace(PREFIX, "");
                var go = goModelRoot.Find(targetName, true);
                if (go)
                {
                    // SetParent keeps the world pose by default, so the sub-root keeps its current
                    // placement and from now on moves with the body object.
                    traRoot.SetParent(go.transform);
                }
                else
                {
                    DebugLog("ComponentAssetPhyic: Cannot find any asset matching: " + targetName, true);
                }
            }
        }

        public ColliderComponent[] GetMagicaClothColliders()
        {
            // Returns every ColliderComponent under the body root, inactive ones included. This
            // relies on Init having stored goBodyRoot.
            return goBodyRoot.GetComponentsInChildren<ColliderComponent>(true);
        }

        public void AssignMagicaClothColliders(List<ColliderComponent> colliders)
        {
            foreach (var cloth in clothes)
                cloth.AssignMagicaClothColliders(colliders);
        }

        public void RemoveIgnoreColliders()
        {
            foreach (var cloth in clothes)
                cloth.RemoveIgnoreColliders();
        }

        /// <summary>
        /// Only the cloth wrapper components are toggled. The model root is checked for null but is
        /// not otherwise used here.
        /// </summary>
        public void SetEnablePhysicAssets(GameObject goModelRoot, bool v)
        {
            if (!goModelRoot)
            {
                DebugLog("SetEnablePhysicAssets(): goModelRoot is null.", true);
                return;
            }

            DebugLog("SetEnablePhysicAssets(" + v + ")");

            foreach (var cloth in clothes)
                cloth.enabled = v;
        }

        private void DebugLog(string log, bool isError = false)
        {
            // The body root name is prepended only once goBodyRoot is set, so messages logged
            // earlier in Init have no object prefix.
            if (goBodyRoot != null) log = goBodyRoot.name + ".ComponentAssetPhysic." + log;
            if (isError)
                Debug.LogError(log);
            else
                Debug.Log(log);
        }
    }
}
