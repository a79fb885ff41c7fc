/*
 * A colour swatch item; clicking it raises OnSelect and shows its highlight.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UIColorDetail : MonoBehaviour
    {
        [SerializeField] private Image colorImage;
        [SerializeField] private Transform highlight;
        [SerializeField] private Button btnSelect;

        public Action OnSelect;

        public void Initialize()
        {
            btnSelect.onClick.RemoveAllListeners();
            btnSelect.onClick.AddListener(() =>
            {
                // A click on an already highlighted swatch returns early, so OnSelect is not
                // raised twice for the same pick.
                if (highlight.gameObject.activeSelf)
                    return;
                OnSelect?.Invoke();
                highlight.gameObject.SetActive(true);
            });
        }

        public void Setup(string backgroundColor)
        {
            // Takes HTML colour strings such as "#FF8800"; a string that fails to parse leaves the
            // colour unchanged.
            if (ColorUtility.TryParseHtmlString(backgroundColor, out var color))
                Setup(color);
        }

        public void Setup(Color backgroundColor)
        {
            colorImage.color = backgroundColor;
        }

        public void Deselect()
        {
            highlight.gameObject.SetActive(false);
        }
    }
}
