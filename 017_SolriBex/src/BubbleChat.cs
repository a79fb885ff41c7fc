/*
 * Base chat bubble: SetText writes the label, then calls the OnSet hook that subclasses override.
 */
using TMPro;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class BubbleChat : MonoBehaviour
{
    public TextMeshProUGUI text;
    
    public void SetText(string t)
    {
        text.text = t;
        OnSet();
    }
    public virtual void OnSet()
    {
        
    }
}
