using UnityEngine;

namespace Coffee.UIExtensions
{
    public enum ShadowStyle
    {
        /// <summary>
        /// None is 0 in ShadowStyle, EffectMode and BlurMode, so unset fields read as None.
        /// </summary>
        None,
        Shadow,
        Outline,
        Outline8,
        Shadow3,
    }

    public enum EffectMode
    {
        None,
        Grayscale,
        Sepia,
        Nega,
        Pixel,
    }

    public enum ColorMode
    {
        /// <summary>
        /// Multiply is 0, so an unset ColorMode reads as Multiply, not as no coloring.
        /// </summary>
        Multiply,
        Fill,
        Add,
        Subtract,
    }

    public enum BlurMode
    {
        None,
        FastBlur,
        MediumBlur,
        DetailBlur,
    }

    public enum EffectArea
    {
        RectTransform,
        Fit,
        Character,
    }

    public interface IParameterTexture
    {
        int parameterIndex { get; set; }
        ParameterTexture ptex { get; }
    }
}
