using UnityEngine;

namespace TheraBytes.BetterUi
{
    public interface IIsActive
    {
        bool IsActive
        {
            get; set;
        }
    }
    /// <summary>
    /// Every IScreenTypeCheck also exposes a settable IsActive through IIsActive.
    /// </summary>
    public interface IScreenTypeCheck : IIsActive
    {
        bool IsScreenType();
    }
}
