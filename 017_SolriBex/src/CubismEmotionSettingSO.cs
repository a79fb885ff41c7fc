/*
 * Asset that links one or more emotions to a single Cubism expression.
 */
using UnityEngine;
using Live2D.Cubism.Framework.Expression;

[CreateAssetMenu(fileName = "Cubism Emotion Setting", menuName = "Cubism Emotion Setting")]
public class CubismEmotionSettingSO : ScriptableObject
{
    public NewEmotion[] emotionSelected;
    public CubismExpressionData dataForCharacter;
}
