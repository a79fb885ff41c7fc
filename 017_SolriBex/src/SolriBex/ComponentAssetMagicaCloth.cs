/*
 * Keeps the collider list of a MagicaCloth on the same object in sync with colliders supplied from
 * outside. Init caches that MagicaCloth. AssignMagicaClothColliders then appends colliders that
 * are not already listed, skipping any whose object name contains one of the configured
 * substrings. RemoveIgnoreColliders clears listed entries that match those substrings. Init has to
 * run first: until it has found a MagicaCloth, assigning colliders does nothing.
 */
using System.Collections.Generic;
using MagicaCloth2;
using UnityEngine;

namespace SolriBex
{
    public class ComponentAssetMagicaCloth : MonoBehaviour
    {
        /// <summary>
        /// Substrings tested with a case-sensitive Contains against collider object names. For
        /// example, "Hair" filters out a collider named "Col_Hair_L". When this is null, both
        /// methods skip filtering.
        /// </summary>
        [SerializeField] private string[] ignoreAddColliderPerName;

        private MagicaCloth magica;

        public void Init()
        {
            magica = gameObject.GetComponent<MagicaCloth>();

            if (!magica)
                Debug.LogError(gameObject.name +
                               ".ComponentAssetMagicaCloth.Init(): This should be placed on the same oject as the MagicaCloth script.");
        }

        public void AssignMagicaClothColliders(List<ColliderComponent> colliders)
        {
            if (!magica) return;
            // Without serialized data there is no collider list to add to, so the call returns
            // quietly.
            if (magica.SerializeData == null) return;
            bool isIgnore = false;
            // Null colliders are passed over. The Contains check below keeps the target list free
            // of duplicates, so passing the same list again adds nothing.
            foreach (var collider in colliders)
                if (collider)
                {
                    if (ignoreAddColliderPerName != null)
                    {
                        // Reset for each collider so a match on an earlier collider does not carry
                        // over and skip later ones.
                        isIgnore = false;
                        foreach (var stringIgnore in ignoreAddColliderPerName)
                        {
                            if (collider.gameObject.name.Contains(stringIgnore))
                            { isIgnore = true; break; }
                        }
                        if (isIgnore) continue;
                    }

                    if (!magica.SerializeData.colliderCollisionConstraint.colliderList.Contains(collider))
                        magica.SerializeData.colliderCollisionConstraint.colliderList.Add(collider);
                }
        }


        public void RemoveIgnoreColliders()
        {
            if (ignoreAddColliderPerName == null) return;
            // Matching entries are set to null instead of being removed, so the list length and
            // the loop index stay valid throughout. The break stops after the first substring that
            // matches a given entry.
            for (int i = 0; i < magica.SerializeData.colliderCollisionConstraint.colliderList.Count; i++)
            {
                foreach (var stringIgnore in ignoreAddColliderPerName)
                {
                    if (magica.SerializeData.colliderCollisionConstraint.colliderList[i] != null &&
                        magica.SerializeData.colliderCollisionConstraint.colliderList[i].name.Contains(stringIgnore))
                    {
                        magica.SerializeData.colliderCollisionConstraint.colliderList[i] = null;
                        break;
                    }
                }
            }
        }

        private void DebugLog(string log, bool isError = false)
        {
            // Prefixes the message with the object name and class name so log lines from several
            // cloth objects can be told apart.
            log = gameObject.name + ".ComponentAssetMagicaCloth." + log;
            if (isError)
                Debug.LogError(log);
            else
                Debug.Log(log);
        }
    }
}
