using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VelreLin.Extension
{
    /// <summary>
    /// Helpers the setting rows, menus and managers call on engine widgets and transforms.
    /// </summary>
    public static class GeneralExtension
    {
        /// <summary>
        /// Sets the toggle without firing its onValueChanged.
        /// </summary>
        public static void Set(this Toggle toggle, bool value)
        {
            toggle.SetIsOnWithoutNotify(value);
        }

        /// <summary>
        /// Sets the slider (clamped to its range) without firing its onValueChanged.
        /// </summary>
        public static void Set(this Slider slider, float value)
        {
            slider.SetValueWithoutNotify(value);
        }

        /// <summary>
        /// Sets the field's text without firing its onValueChanged.
        /// </summary>
        public static void Set(this TMP_InputField inputField, string value)
        {
            inputField.SetTextWithoutNotify(value);
        }

        /// <summary>
        /// Zero local position and rotation with unit scale, e.g. after reparenting a cloned item.
        /// </summary>
        public static void Reset(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Sizes the rect to this width with its current anchors.
        /// </summary>
        public static void SetWidth(this RectTransform rectTransform, float width)
        {
            Vector2 size = rectTransform.sizeDelta;
            rectTransform.sizeDelta = new Vector2(size.x + width - rectTransform.rect.width, size.y);
        }

        /// <summary>
        /// Sizes the rect to this height with its current anchors.
        /// </summary>
        public static void SetHeight(this RectTransform rectTransform, float height)
        {
            Vector2 size = rectTransform.sizeDelta;
            rectTransform.sizeDelta = new Vector2(size.x, size.y + height - rectTransform.rect.height);
        }

        /// <summary>
        /// First descendant, depth first, whose name holds the given name, ignoring case; null if none.
        /// </summary>
        public static Transform FindTransform(this Transform root, string name)
        {
            foreach (Transform child in root)
            {
                if (child.name.ToLower().Contains(name.ToLower()))
                {
                    return child;
                }

                Transform found = child.FindTransform(name);

                if (found)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// First descendant, depth first, whose name is exactly the given name; null if none.
        /// </summary>
        public static Transform FindTransformExactName(this Transform root, string name)
        {
            foreach (Transform child in root)
            {
                if (child.name == name)
                {
                    return child;
                }

                Transform found = child.FindTransformExactName(name);

                if (found)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
