/*
 * Suggestion bubble that copies the label into suggestedText whenever SetText triggers OnSet.
 */
using TMPro;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class BubbleSuggestion : BubbleChat
{
    public string suggestedText;
    public override void OnSet()
    {
        base.OnSet();
        suggestedText = text.text;
    }
    public void OnClickSuggestion()
    {
        
    }
}
