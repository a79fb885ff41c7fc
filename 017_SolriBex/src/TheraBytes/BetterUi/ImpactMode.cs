using UnityEngine;

namespace TheraBytes.BetterUi
{
    public enum ImpactMode
    {
        PixelHeight,
        PixelWidth,
        AspectRatio,
        InverseAspectRatio,
        Dpi,
        /// <summary>
        /// Dpi is 4, so the five static slots are numbered 5 to 9.
        /// </summary>
        StaticMethod1,
        StaticMethod2,
        StaticMethod3,
        StaticMethod4,
        StaticMethod5
    }
}
