/*
 * Gives parameterless public methods that each pass one fixed NewEmotion value to the referenced
 * CharacterBlendshape's SetBlendshape, so characterBlendshape must be assigned in the inspector
 * before any of them is called.
 */
using UnityEngine;

public class CharacterBlendshapeEmotion : MonoBehaviour
{
    [SerializeField] CharacterBlendshape characterBlendshape;

    #region Utility

    public void SetAngerEmotion() => characterBlendshape.SetBlendshape(NewEmotion.Anger);

    public void SetExcitedEmotion() => characterBlendshape.SetBlendshape(NewEmotion.Excitement);

    public void SetJoyEmotion() => characterBlendshape.SetBlendshape(NewEmotion.Joy);

    public void SetNeutralEmotion() => characterBlendshape.SetBlendshape(NewEmotion.Neutral);

    public void SetSadEmotion() => characterBlendshape.SetBlendshape(NewEmotion.Sadness);

    public void SetSurprisedEmotion() => characterBlendshape.SetBlendshape(NewEmotion.Surprise);

    #endregion
}
