using UnityEngine;

namespace VelreLin.Extension
{
    /// <summary>
    /// Hierarchy lookups the character and asset scripts call on a GameObject.
    /// </summary>
    public static class GameObjectExtension
    {
        /// <summary>
        /// The first object, depth first from root itself, whose name is exactly name; inactive
        /// objects are searched only with includeInactive. Null if none.
        /// </summary>
        public static GameObject Find(this GameObject root, string name, bool includeInactive)
        {
            foreach (Transform child in root.GetComponentsInChildren<Transform>(includeInactive))
            {
                if (child.name == name)
                {
                    return child.gameObject;
                }
            }

            return null;
        }
    }
}
