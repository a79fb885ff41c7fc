// Stand-in for uGUI's graphics: the material, sprite and texture that Graphic, Image and RawImage hold (nothing is drawn).
namespace UnityEngine.UI
{
    public abstract partial class Graphic
    {
        private static Material s_DefaultUI;

        [SerializeField] protected Material m_Material;

        /// <summary>The material shared by every graphic that has none of its own.</summary>
        public static Material defaultGraphicMaterial => s_DefaultUI ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };

        public virtual Material defaultMaterial => defaultGraphicMaterial;

        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }

        public virtual Texture mainTexture => material != null ? material.mainTexture : null;
    }

    public partial class Image
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }

        public override Texture mainTexture => m_Sprite != null ? m_Sprite.texture : base.mainTexture;
    }

    public partial class RawImage
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture { get => m_Texture; set => m_Texture = value; }

        public override Texture mainTexture => m_Texture != null ? m_Texture : base.mainTexture;
    }
}
