/*
 * Debug display that finds a uLipSyncBlendShape and a CharacterBlendshape in the scene and then
 * shows, in blendshapeState, whether ForcingToZero is set.
 */
using TMPro;
using UnityEngine;
using uLipSync;

public class TestingLipsync : MonoBehaviour
{
    public uLipSyncBlendShape lipsyncBlendshape;
    public CharacterBlendshape blendshaper;
    public TextMeshProUGUI lipsyncBlendshapeState;
    public TextMeshProUGUI blendshapeState;
    // Update is called once per frame
    void Update()
    {
        // FindObjectOfType scans the scene again every frame while either reference is still
        // missing.
        if(lipsyncBlendshape == null)
        {
            lipsyncBlendshape = FindObjectOfType<uLipSyncBlendShape>();
        }
        if(blendshaper == null)
        {
            blendshaper = FindObjectOfType<CharacterBlendshape>();
        }

        if(lipsyncBlendshape == null)
        {
            return;
        }

        if(blendshaper == null)
        {
            return;
        }

        blendshapeState.text = blendshaper.ForcingToZero ? "Force Enabled": "Force Disabled";
    }
}
