using UnityEngine.UI;

namespace TheraBytes.BetterUi
{
    public interface IBetterHorizontalOrVerticalLayoutGroup
    {
        /// <summary>
        /// Getter-only, so implementers own the sizer instances and callers cannot replace them.
        /// </summary>
        MarginSizeModifier PaddingSizer { get; }
        FloatSizeModifier SpacingSizer { get; }
    }
}
