/*
 * Tints the attached Image with trueColor or falseColor according to a bool. The Image is fetched
 * on first use, and without an Image nothing changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UIChangeColor : MonoBehaviour
    {
        public Color trueColor = Color.white;
        public Color falseColor = Color.white;
        private Image currentImage;
        public void ChangeColor(bool val)
        {
            // The 'is null' check skips Unity's null override and only tests whether a lookup has
            // been stored yet.
            if (currentImage is null)
            {
                currentImage = GetComponent<Image>();
            }
            if (currentImage)
            {
                currentImage.color = val ? trueColor : falseColor;
            }
        }
    }
}
