/*
 * Wraps one code box and keeps its border colour in step with focus, content and error state.
 * Awake parses the colours and hooks the field's select, change and deselect events.
 * SetBorderError lets the owning group force or clear the error colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UIInputOTP : MonoBehaviour
    {
        public TMP_InputField InputField => inputField;

        [SerializeField]
        private TMP_InputField inputField;
        [SerializeField]
        private Image borderImage;
        
        private Color _selectedColor;
        private Color _errorColor;
        private Color _normalColor;

        
        private void Awake()
        {
            ColorUtility.TryParseHtmlString("#3898FF", out _selectedColor);
            ColorUtility.TryParseHtmlString("#FF0307", out _errorColor);
            _normalColor = Color.white;
            _normalColor.a = 0.1f;
            
            // Selecting shows the selected colour. Typing keeps it while there is text and drops
            // to the normal colour when the box is emptied. Deselecting a box that still holds
            // text keeps the selected colour.
            inputField.onSelect.AddListener(_ =>
            {
                borderImage.color = _selectedColor;
            });

            inputField.onValueChanged.AddListener(s =>
            {
                borderImage.color = string.IsNullOrEmpty(s) ? _normalColor : _selectedColor;
            });
            
            inputField.onDeselect.AddListener(s =>
            {
                if (string.IsNullOrEmpty(inputField.text))
                    borderImage.color = _normalColor;
            });
        }

        public void SetBorderError(bool active)
        {
            
            // Clearing the error restores a colour based on content alone, not focus: an empty box
            // goes back to normal.
            var lastColor = string.IsNullOrEmpty(inputField.text) ? _normalColor : _selectedColor;
            borderImage.color = active ? _errorColor : lastColor;
        }

        public override string ToString()
        {
            return inputField.text;
        }
    }
}
