/*
 * Editor-created asset pairing a face renderer with emotion presets; Inject hands that renderer to
 * every preset so each can list and apply its blend shapes.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Facial Animation Data", menuName = "SolriBex/Facial Animation")]
public class FacialAnimationData : ScriptableObject
{
    public SkinnedMeshRenderer face;
    public List<FacialEmotion> emotions;
    
    public void Inject()
    {
        foreach (var emo in emotions)
        {
            emo.Inject(face);
        }
    }
}
