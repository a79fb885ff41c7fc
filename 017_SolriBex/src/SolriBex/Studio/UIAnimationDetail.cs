/*
 * One entry in an animation list: a toggle with a name label whose colour switches between the
 * selected and normal colours as the toggle changes. SetInfo sets the label and adds a listener
 * that calls the given callback only when the toggle turns on, never when it turns off.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
public class UIAnimationDetail : MonoBehaviour
{
    [SerializeField]
    private Toggle toggleAnimation;
    [SerializeField]
    private TextMeshProUGUI textAnimationName;
    [SerializeField]
    private Color selectedColor, normalColor;

    public Toggle ToggleAnimation
    {
        get 
        { 
            return toggleAnimation; 
		}
    }

    /// <summary>
    /// The toggle's own Image, cached in Awake; it is recoloured only if present.
    /// </summary>
    Image _image;

    private void Awake()
	{
		_image = toggleAnimation.GetComponent<Image>();
        toggleAnimation.onValueChanged.AddListener((value) =>
        {
            if (_image)
            {
                _image.color = value ? selectedColor : normalColor;
            }
        });
	}

	public void SetInfo(string name,Action onClick)
    {
        textAnimationName.text = name;

		toggleAnimation.onValueChanged.AddListener((value) =>
		{
            toggleAnimation.graphic.color = value ? selectedColor : normalColor;
            if (value)
            {
                onClick?.Invoke();
            }
		});
	}

}
}
