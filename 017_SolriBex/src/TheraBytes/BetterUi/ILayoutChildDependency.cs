using UnityEngine;

namespace TheraBytes.BetterUi
{
    public interface ILayoutChildDependency
    {
        void ChildSizeChanged(Transform child);
        /// <summary>
        /// Adding and enabling share one callback, so a handler cannot tell them apart; the same
        /// holds for removing and disabling.
        /// </summary>
        void ChildAddedOrEnabled(Transform child);
        void ChildRemovedOrDisabled(Transform child);
    }
}
