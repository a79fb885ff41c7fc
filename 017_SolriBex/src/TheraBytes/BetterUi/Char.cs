using TheraBytes;
using UnityEngine;

namespace TheraBytes.BetterUi
{
    public interface IImageAppearanceProvider
    {
        ColorMode ColoringMode { get; }
        Color SecondColor { get; set; }
        Color color { get; set; }

        string MaterialType { get; set; }
        MaterialEffect MaterialEffect { get; set; }

        VertexMaterialData MaterialProperties { get; }
        Material material { get; }

        void SetMaterialProperty(int propertyIndex, float value);
        float GetMaterialPropertyValue(int propertyIndex);
        void SetMaterialDirty();
    }

    /// <summary>
    /// This ColorMode is distinct from Coffee.UIExtensions.ColorMode; with both namespaces
    /// imported, the name is ambiguous and must be qualified.
    /// </summary>
    public enum ColorMode { Color, HorizontalGradient, VerticalGradient }

    /// <summary>
    /// Normal is 0 and is the value of an unset MaterialEffect.
    /// </summary>
    public enum MaterialEffect { Normal, Additive, LinearDodge, Multiply, Overlay }
}
