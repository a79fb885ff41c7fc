using System;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UIBackgroundDetail : UIImageFetcher
    {
        [SerializeField] private Button btnSelect;
        [SerializeField] private Image imageBackground;
        [SerializeField] private Transform highlight;

        public Action OnSelect;

        /// <summary>
        /// Clears earlier listeners, so a detail reused by a refresh keeps one; OnSelect runs before the
        /// highlight is shown.
        /// </summary>
        public void Initialize()
        {
            btnSelect.onClick.RemoveAllListeners();
            btnSelect.onClick.AddListener(() =>
            {
                OnSelect?.Invoke();
                highlight.gameObject.SetActive(true);
            });
        }

        public async void Setup(Sprite sprite)
        {
            imageBackground.sprite = sprite;
        }

        public void Deselect()
        {
            highlight.gameObject.SetActive(false);
        }
    }
}
