/*
 * Sets a button's label text and adds a click listener; each SetInfo call adds another listener
 * alongside earlier ones.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class QuickMessageSelectorUI :MonoBehaviour
{
    public TextMeshProUGUI content;
    public Button button;

    public void SetInfo(string text, UnityAction OnClick)
    {
        content.text = text;
        button.onClick.AddListener(OnClick);
    }
}
