/*
 * Switches the render pipeline asset between a low- and a high-quality one, starting on low in
 * Start.
 */
using System.Collections.Generic;
using uLipSync;
using UnityEngine;
using UnityEngine.Rendering;

public class Test : MonoBehaviour
{
    public uLipSyncBlendShape blendshape ;
    [SerializeField]
    private RenderPipelineAsset lowQualityAsset;
    [SerializeField]
    private RenderPipelineAsset highQualityAsset;
    public List<LipsyncBlendshapeKeys> infos;
    private void Start()
    {
        ChangeRenderPipeline(lowQualityAsset);
    }

    /// <summary>
    /// Sets both the global default and the current quality level's pipeline, because a
    /// quality-level asset takes precedence over the default. A null asset only logs an error.
    /// </summary>
    public void ChangeRenderPipeline(RenderPipelineAsset newAsset)
    {
        if (newAsset != null)
        {
            // Set the default render pipeline
            GraphicsSettings.defaultRenderPipeline = newAsset;

            // Reassign quality settings
            QualitySettings.renderPipeline = newAsset;

            Debug.Log("Render Pipeline Asset changed to: " + newAsset.name);
        }
        else
        {
            Debug.LogError("New Render Pipeline Asset is null!");
        }
    }

    public void SwitchToHighQuality()
    {
        ChangeRenderPipeline(highQualityAsset);
    }

    public void SwitchToLowQuality()
    {
        ChangeRenderPipeline(lowQualityAsset);
    }
}
