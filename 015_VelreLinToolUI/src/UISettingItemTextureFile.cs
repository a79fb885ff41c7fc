/*
 * Shows a given texture as its icon sprite and stores an on/off value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace VelreLin.Tool.UI
{
    public partial class UISettingItemTextureFile : UISettingItem
    {
        [SerializeField] Image imgIcon;
        [SerializeField] Texture2D textureFile;

        [SerializeField] bool valueOnOff;

        public Action<bool> OnIconTogglePressed;

        public void Init(Texture2D textureFile, bool onOff)
        {
            this.textureFile = textureFile;
            // The sprite covers the whole texture, pivots at its bottom-left corner and uses 100
            // pixels per unit, and textureFile must not be null.
            imgIcon.sprite = Sprite.Create(this.textureFile, new Rect(0.0f, 0.0f, this.textureFile.width, this.textureFile.height), new Vector2(0, 0), 100.0f);

            valueOnOff = onOff;
        }
    }
}
