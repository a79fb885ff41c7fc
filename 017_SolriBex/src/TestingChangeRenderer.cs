using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using System.Reflection;

/// <summary>
/// Copies shadow settings and the renderer list from the given character pipeline asset into the active URP
/// asset at runtime. The changes are written to that asset object itself.
/// </summary>
public class TestingChangeRenderer : MonoBehaviour
{
    public UniversalRenderPipelineAsset characterPipelineAsset; // Drag the Character pipeline asset in Inspector

    // Function to attempt copying settings from the character pipeline asset into the active Renderpipeline
    public void TryCopy(UniversalRenderPipelineAsset character)
    {
        // Get the active URP asset
        var current = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;

        // The as-cast yields null when the active pipeline is not URP, so nothing is copied in
        // that case.
        if (current != null && character != null)
        {
            // Copy shadow and other key settings
            CopyShadowSettings(current, character);

            // Copy renderer data list (often used for shadows and SSAO)
            CopyRendererList(current, character);
        }
        else
        {
            Debug.LogError("Active or character pipeline asset is null or not a URP asset!");
        }
    }

    // Helper function to copy shadow-related settings
    void CopyShadowSettings(UniversalRenderPipelineAsset target, UniversalRenderPipelineAsset source)
    {
        target.shadowDistance = source.shadowDistance;
        target.shadowCascadeCount = source.shadowCascadeCount;
        target.shadowDepthBias = source.shadowDepthBias;
        target.shadowNormalBias = source.shadowNormalBias;

        // Copy reflection-based internal fields
        SetField(target, "m_SupportsSoftShadows", source.supportsSoftShadows);
        SetField(target, "m_SupportsDynamicBatching", source.supportsDynamicBatching);
    }

    // Helper function to copy the renderer data list
    void CopyRendererList(UniversalRenderPipelineAsset target, UniversalRenderPipelineAsset source)
    {
        // This looks up a private field by name; when it is absent, nothing is copied and an error
        // is logged.
        FieldInfo rendererDataField = typeof(UniversalRenderPipelineAsset).GetField("m_RendererDataList", BindingFlags.NonPublic | BindingFlags.Instance);
        if (rendererDataField != null)
        {
            var list = rendererDataField.GetValue(source) as ScriptableRendererData[];
            // An empty or null source list leaves the target's list unchanged.
            if (list != null && list.Length > 0)
            {
                // A new array is assigned so the target does not share the source's array. The
                // renderer data objects themselves are shared references.
                var copiedList = new ScriptableRendererData[list.Length];
                for (int i = 0; i < list.Length; i++)
                {
                    copiedList[i] = list[i]; // Copy reference
                }
                rendererDataField.SetValue(target, copiedList);
            }
            else
            {
                Debug.LogWarning("Source renderer data list is null or empty.");
            }
        }
        else
        {
            Debug.LogError("Renderer data list field not found in UniversalRenderPipelineAsset.");
        }
    }

    // Set a private/internal field via reflection
    void SetField(object obj, string fieldName, object value)
    {
        // GetField on the runtime type does not return private fields declared on base classes, so
        // those names log a warning.
        var field = obj.GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
        if (field != null)
        {
            field.SetValue(obj, value);
        }
        else
        {
            Debug.LogWarning($"Field '{fieldName}' not found on {obj.GetType().Name}");
        }
    }
}
