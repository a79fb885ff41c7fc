// Stand-in for MintzuWorks' Utilities: the transform helpers that the project calls.
using UnityEngine;

namespace MintzuWorks
{
    public static class Utilities
    {
        /// <summary>
        /// The first transform named <paramref name="name"/> under <paramref name="parent"/> (the parent
        /// itself not counted), searching each child and then its children in order; null if none.
        /// </summary>
        public static Transform FindChildRecursive(Transform parent, string name)
        {
            if (parent == null) return null;
            for (int i = 0; i < parent.childCount; i++)
            {
                var child = parent.GetChild(i);
                if (child.name == name) return child;
                var found = FindChildRecursive(child, name);
                if (found != null) return found;
            }
            return null;
        }
    }
}
