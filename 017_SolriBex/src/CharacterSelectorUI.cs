/*
 * Button for one selectable character: SetInfo fills the portrait and ring colour from
 * CharacterData and adds the click handler, and Highlight and Dehighlight toggle an optional
 * highlight object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CharacterSelectorUI : MonoBehaviour
{
    public Image image; // Reference to the button's image component
    public Button button;
    public GameObject highlight;
    public Image ring;
    public void SetInfo(CharacterData characterData,UnityAction ClickEvent)
    { 
        image.sprite = characterData.portrait;
        // AddListener adds to the listeners already there, so calling SetInfo twice makes a click
        // run both handlers.
        button.onClick.AddListener(ClickEvent);
        ring.color = characterData.colorCode;
    }

    public void Highlight()
    {
        if(highlight)
        {
            highlight.gameObject.SetActive(true);
        }
    }
    public void Dehighlight()
    {
        if(highlight)
        {
            highlight.gameObject.SetActive(false);
        }
    }

}
