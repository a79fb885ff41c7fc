/*
 * Steps through every blendshape on the assigned renderer's mesh and reads its name and current
 * weight, using the same index for the mesh and the renderer.
 */
using UnityEngine;

public class TraitBlendShapeScrapper : MonoBehaviour
{
    [SerializeField] private TraitBlendShapeData traitBlendShapeData;
    [SerializeField] private SkinnedMeshRenderer skinnedMeshRenderer;

    public void ScrapBlendShapeWeight()
    {
        Mesh mesh           = skinnedMeshRenderer.sharedMesh;
        
        var blendShapeCount = mesh.blendShapeCount;
        for (int i = 0; i < blendShapeCount; i++)
        {
            var blendShapeName   = mesh.GetBlendShapeName(i);
            var blendShapeWeight = skinnedMeshRenderer.GetBlendShapeWeight(i);
        }
    }
}
