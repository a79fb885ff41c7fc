/*
 * Keeps a FlexibleColorPicker, a text field and an alpha field in sync. Picker changes rewrite
 * both fields without notify, in hex, rgba or hsla form as the dropdown chooses. Typed text is
 * parsed back in the same form and pushed to the picker. Every colour change after the first is
 * reported through OnColorSelected.
 */
using System;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolriBex.Studio
{
    public class UIColorPickerMenu : UIResponsiveMenu
    {
        [SerializeField] private FlexibleColorPicker flexibleColorPicker;
        [SerializeField] private Button overlayButton;
        [SerializeField] private TMP_Dropdown dropdownMode;
        [SerializeField] private TMP_InputField colorInputField;
        [SerializeField] private TMP_InputField alphaInputField;

        public Action<Color> OnColorSelected;
        public Action OnClose;

        private bool changedOnce;

        public override void Initialize()
        {
            overlayButton.onClick.AddListener(() => { OnClose?.Invoke(); });

            flexibleColorPicker.onColorChange.AddListener(OnColorChanged);
            // Changing the mode only rewrites the text field in the new form.
            dropdownMode.onValueChanged.AddListener(index => OnColorChanged(flexibleColorPicker.color));
            alphaInputField.onValueChanged.AddListener(OnAlphaInputChanged);
            colorInputField.onValueChanged.AddListener(input => OnColorInputChanged(input));
            colorInputField.onSubmit.AddListener(input => OnColorInputChanged(input, true));
            base.Initialize();
        }

        private void OnColorChanged(Color color)
        {
            // Alpha is shown as a percentage, e.g. 0.5 becomes "50.0%". SetTextWithoutNotify keeps
            // this from re-entering OnAlphaInputChanged.
            alphaInputField.SetTextWithoutNotify($"{color.a * 100f:F1}%");

            string hex = ColorUtility.ToHtmlStringRGB(color);
            string rgba = $"rgba({color.r * 255f:F0},{color.g * 255f:F0},{color.b * 255f:F0},{color.a:F2})";

            Color.RGBToHSV(color, out float h, out float s, out float v);
            switch (dropdownMode.value)
            {
                case 0:
                    colorInputField.SetTextWithoutNotify("#" + hex);
                    break;
                case 1:
                    colorInputField.SetTextWithoutNotify(rgba);
                    break;
                case 2:
                    // Converts HSV to HSL: l = v(1 − s/2), and saturation is (v − l)/min(l, 1 −
                    // l), or 0 at l = 0 or 1. Pure red (v = 1, s = 1) gives "hsla(0, 100%, 50%,
                    // 1)".
                    float l = v * (1f - s / 2f);
                    colorInputField.SetTextWithoutNotify($"hsla({h * 360f:F0}, {(l <= 0f || l >= 1f ? 0f : (v - l) / Mathf.Min(l, 1f - l)) * 100f:F0}%, {l * 100f:F0}%, {color.a})");
                    break;
            }

            // The first change after Initialize only fills the fields; every later change is
            // reported.
            if (changedOnce)
                OnColorSelected?.Invoke(color);

            changedOnce = true;
        }

        private void OnAlphaInputChanged(string input)
        {
            // Drops everything but digits and dots, then clamps to 0–100. So "50%" sets alpha 0.5
            // and "150" sets 1.
            var sanitized = Regex.Replace(input, @"[^0-9.]", "");
            if (float.TryParse(sanitized, out float alpha))
            {
                alpha = Mathf.Clamp(alpha, 0f, 100f);
                float normalizedAlpha = alpha / 100f;

                Color c = flexibleColorPicker.color;
                c.a = normalizedAlpha;
                flexibleColorPicker.SetColor(c);
            }
        }

        private void OnColorInputChanged(string input, bool notify = false)
        {
            // White is the result when the mode is outside 0–2 or the RGBA or HSLA parse finds no
            // match.
            Color newColor = Color.white;

            switch (dropdownMode.value)
            {
                case 0:
                    // A missing '#' is added, so "FF0000" parses as red.
                    if (!input.StartsWith("#")) input = "#" + input;
                    ColorUtility.TryParseHtmlString(input, out newColor);
                    break;
                case 1:
                    newColor = ParseRGBA(input);
                    break;
                case 2:
                    newColor = ParseHSLA(input);
                    break;
            }

            // Typing updates the picker silently; only a submit uses SetColor.
            if (notify)
                flexibleColorPicker.SetColor(newColor);
            else
                flexibleColorPicker.SetColorWithoutNotify(newColor);
        }

        private Color ParseRGBA(string input)
        {
            Color ParseRGB(Match match)
            {
                int r = int.Parse(match.Groups[1].Value);
                int g = int.Parse(match.Groups[2].Value);
                int b = int.Parse(match.Groups[3].Value);
                float a = match.Groups[4].Success ? float.Parse(match.Groups[4].Value) : 1f;
                // r, g and b are divided by 255, while alpha is read as already in 0–1. For
                // example, "rgba(255,0,0,0.5)" gives (1, 0, 0, 0.5).
                return new Color(r / 255f, g / 255f, b / 255f, a);
            }

            // Standard RGB or RGBA
            var matchStandard = Regex.Match(input, @"rgba?\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)(?:\s*,\s*([\d\.]+))?\s*\)");

            // RGB with dot separator or comma/space-separated with optional alpha
            var matchDots = Regex.Match(input, @"^(\d+)[,\s]+(\d+)[,\s]+(\d+)(?:[,\s]+([\d\.]+))?$");

            // The anchored form is bare numbers separated by commas or whitespace, e.g. "255 128
            // 0"; it is tried before the rgba(...) form.
            if (matchDots.Success)
                return ParseRGB(matchDots);

            if (matchStandard.Success)
                return ParseRGB(matchStandard);

            return Color.white;
        }


        private Color ParseHSLA(string input)
        {
            // Needs % on saturation and lightness and integer h, s and l. Hue is divided by 360
            // and percentages by 100.
            var match = Regex.Match(input, @"hsla?\(\s*(\d+)\s*,\s*(\d+)%\s*,\s*(\d+)%\s*(?:,\s*([\d\.]+))?\s*\)");
            if (match.Success)
            {
                float h = float.Parse(match.Groups[1].Value) / 360f;
                float s = float.Parse(match.Groups[2].Value) / 100f;
                float l = float.Parse(match.Groups[3].Value) / 100f;
                float a = match.Groups[4].Success ? float.Parse(match.Groups[4].Value) : 1f;
                return HSLToRGB(h, s, l, a);
            }

            return Color.white;
        }

        private Color HSLToRGB(float h, float s, float l, float a)
        {
            float r, g, b;
            if (s == 0)
            {
                r = g = b = l;
            }
            else
            {
                // The standard HSL-to-RGB step. For h = 0, s = 1, l = 0.5: q = 1 and p = 0, so r =
                // 1, g = 0, b = 0.
                float q = l < 0.5f ? l * (1 + s) : l + s - l * s;
                float p = 2 * l - q;
                r = HueToRGB(p, q, h + 1f / 3f);
                g = HueToRGB(p, q, h);
                b = HueToRGB(p, q, h - 1f / 3f);
            }

            return new Color(r, g, b, a);
        }

        private float HueToRGB(float p, float q, float t)
        {
            // t is shifted into 0–1 once and then mapped piecewise: ramp, plateau at q, ramp down,
            // then p.
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            if (t < 1f / 6f) return p + (q - p) * 6f * t;
            if (t < 1f / 2f) return q;
            if (t < 2f / 3f) return p + (q - p) * (2f / 3f - t) * 6f;
            return p;
        }
    }
}
