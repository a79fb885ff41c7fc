/*
 * Loads one sprite from Resources on first request and caches it for later calls.
 */
using UnityEngine;

namespace UnityEngine.UI.ProceduralImage
{
    public static class EmptySprite
    {
        static Sprite instance;
        public static Sprite Get()
        {
            if (instance == null)
            {
                instance = Resources.Load<Sprite>("procedural_ui_image_default_sprite");
            }
            return instance;
        }

        public static bool IsEmptySprite(Sprite s)
        {
            // Compares by reference; while loading fails, Get returns null, so a null sprite
            // counts as empty.
            if (Get() == s)
            {
                return true;
            }
            return false;
        }
    }
}
