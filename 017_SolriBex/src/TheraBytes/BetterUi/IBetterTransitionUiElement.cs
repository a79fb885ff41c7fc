using System.Collections.Generic;

namespace TheraBytes.BetterUi
{
    public interface IBetterTransitionUiElement
    {
        /// <summary>
        /// Getter only: callers add or remove transitions on the returned list itself.
        /// </summary>
        List<Transitions> BetterTransitions { get; }
    }
}
