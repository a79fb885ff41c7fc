using UnityEngine;

namespace SolriBex.Render.Utils
{
    /// <summary>
    /// Utility class for handling outline material properties
    /// </summary>
    public static class OutlineMaterialUtility
    {
        /// <summary>
        /// Copies the outline thickness from one material to another
        /// </summary>
        /// <param name="targetMaterial">The material to copy to</param>
        /// <param name="sourceMaterial">The material to copy from</param>
        public static void SyncOutlineThickness(this Material targetMaterial, Material sourceMaterial)
        {
            // Does nothing if either material is null or its shader lacks _Outline_Thickness, so
            // the target keeps its own value.
            if (sourceMaterial != null && targetMaterial != null && 
                sourceMaterial.HasProperty("_Outline_Thickness") && 
                targetMaterial.HasProperty("_Outline_Thickness"))
            {
                // Only the thickness is copied; other outline properties are left alone.
                float thickness = sourceMaterial.GetFloat("_Outline_Thickness");
                targetMaterial.SetFloat("_Outline_Thickness", thickness);
            }
        }
    }
}
