// Stand-in for Magica Cloth 2: the cloth component and its colliders; it holds its settings and build state and simulates nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MagicaCloth2
{
    /// <summary>A collider that cloth collides with; the stand-in keeps only its place in the hierarchy.</summary>
    public class ColliderComponent : MonoBehaviour
    {
    }

    /// <summary>The collider settings of a cloth: which colliders it collides with.</summary>
    [Serializable]
    public class ColliderCollisionConstraintData
    {
        public List<ColliderComponent> colliderList = new List<ColliderComponent>();
    }

    /// <summary>The settings a cloth is built from.</summary>
    [Serializable]
    public class ClothSerializeData
    {
        /// <summary>The bones the cloth hangs from.</summary>
        public List<Transform> rootBones = new List<Transform>();

        public ColliderCollisionConstraintData colliderCollisionConstraint = new ColliderCollisionConstraintData();
    }

    public class MagicaCloth : MonoBehaviour
    {
        [SerializeField] private ClothSerializeData serializeData = new ClothSerializeData();

        private bool initialized;
        private bool autoBuild = true;
        private bool built;
        private bool parametersChanged;

        public ClothSerializeData SerializeData => serializeData;

        private void Start()
        {
            if (autoBuild && !built)
            {
                BuildAndRun();
            }
        }

        /// <summary>Marks the settings as changed, to be taken in at the next build.</summary>
        public void SetParameterChange()
        {
            parametersChanged = true;
        }

        /// <summary>Readies the cloth for a build; a second call does nothing.</summary>
        public void Initialize()
        {
            initialized = true;
        }

        /// <summary>Keeps the cloth from building itself at Start; BuildAndRun must then be called.</summary>
        public void DisableAutoBuild()
        {
            autoBuild = false;
        }

        /// <summary>Points the cloth's bones at the transforms of the same name in the map, leaving those the map lacks.</summary>
        public void ReplaceTransform(Dictionary<string, Transform> replaceDict)
        {
            if (replaceDict == null) return;
            var bones = serializeData.rootBones;
            for (int i = 0; i < bones.Count; i++)
            {
                if (bones[i] != null && replaceDict.TryGetValue(bones[i].name, out var replacement) && replacement != null)
                {
                    bones[i] = replacement;
                }
            }
        }

        /// <summary>Builds the cloth from its settings and starts it; returns false when it was built already.</summary>
        public bool BuildAndRun()
        {
            if (built) return false;
            if (!initialized) Initialize();
            parametersChanged = false;
            built = true;
            return true;
        }
    }
}
