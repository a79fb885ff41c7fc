using UnityEngine;

namespace InternalTool
{
    [System.Serializable]
    public enum ActInputType
    {
        /// <summary>
        /// Chat is 0, so an unset input type reads as Chat.
        /// </summary>
        Chat,
        Delay
    }
}
