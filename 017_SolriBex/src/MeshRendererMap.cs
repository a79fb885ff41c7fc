/*
 * Holds a serialized list of skinned mesh renderers and returns the one at a given index, or null
 * for any index outside the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshRendererMap : MonoBehaviour
{
    [SerializeField]
    private List<SkinnedMeshRenderer> skinnedMeshRenderers = new();

    public SkinnedMeshRenderer GetSkinnedMeshRenderer(int rendererIndex)
    {
        if (rendererIndex >= 0 && rendererIndex < skinnedMeshRenderers.Count)
        {
            return skinnedMeshRenderers[rendererIndex];
        }

        return null;
    }
}
