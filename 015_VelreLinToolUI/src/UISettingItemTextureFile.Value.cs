/*
 * Keeps a texture on the Image's material: SetValue assigns it as mainTexture and GetValue reads
 * it back. Start and Init do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace VelreLin.Tool.UI
{
	public partial class UISettingItemTextureFile : UISettingItem
	{
		public Action<Color> OnEdit;
		public Action<Texture> OnPressed;
		[Header("=== UI ===")]
		[SerializeField]
		private Image imgTexture;

		void Start()
		{
		}

		public void Init()
		{
		}

		public Texture GetValue()
		{
			return imgTexture.material.mainTexture;
		}

		public void SetValue(Texture value)
		{
			imgTexture.material.mainTexture = value;
		}
	}
}
