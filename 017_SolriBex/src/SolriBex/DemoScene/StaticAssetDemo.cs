/*
 * On Start, searches the character's hierarchy for a descendant whose name equals the asset's
 * name. It then makes the asset a child of that transform and calls the Reset extension on the
 * asset's transform. Nothing moves when no descendant matches; a message is logged instead.
 */
using VelreLin.Extension;
using UnityEngine;

namespace SolriBex.DemoScene
{
    public class StaticAssetDemo : MonoBehaviour
    {
        [SerializeField] private GameObject goCharacter;
        [SerializeField] private GameObject goAsset;

        private void Start()
        {
            WhatToDoWithTheAsset(goCharacter, goAsset);
        }

        private void WhatToDoWithTheAsset(GameObject goCharacter, GameObject goAsset)
        {
            Transform trAssetRoot = CheckForAssetRoot(goCharacter.transform, goAsset.name);

            if (!trAssetRoot)
            {
                Debug.Log(goAsset.name + "no found in the Character hierarchy");
                return;
            }

            // The parent setter keeps the world position, so the asset stays where it is until
            // Reset runs on the new parent.
            goAsset.transform.parent = trAssetRoot;
            goAsset.transform.Reset();
            Debug.Log(goAsset.name + "found and assigned to the Character hierarchy!");
        }

        private Transform CheckForAssetRoot(Transform trRoot, string baseName)
        {
            return CheckForChildName(trRoot, baseName);
        }

        /// <summary>
        /// Depth-first search that checks each child's name before descending into it; the first
        /// match wins, the root itself is never compared, and null means no match.
        /// </summary>
        private Transform CheckForChildName(Transform parent, string baseName)
        {
            foreach (Transform child in parent)
            {
                if (child.name == baseName)
                    return child;
                Transform childBJ = CheckForChildName(child, baseName);
                if (childBJ)
                    return childBJ;
            }

            return null;
        }
    }
}
