// Stand-in for the Unity engine's base rendering types (Texture, Texture2D, Sprite, Material, Shader, RenderTexture, Screen): they hold their values and draw nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        R8 = 63, RG16 = 62, ETC2_RGBA8 = 47, ASTC_6x6 = 50
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7,
        ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16
    }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public partial class Texture : Object
    {
        internal int texWidth, texHeight;

        public virtual int width { get => texWidth; set => texWidth = value; }
        public virtual int height { get => texHeight; set => texHeight = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public partial class Texture2D : Texture
    {
        private Color[] pixels;
        private TextureFormat textureFormat;
        private bool mipChain;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Init(width, height, textureFormat, mipChain); }

        private void Init(int w, int h, TextureFormat f, bool mips)
        {
            if (w < 0 || h < 0) throw new ArgumentException("Texture dimensions must not be negative.");
            texWidth = w;
            texHeight = h;
            textureFormat = f;
            mipChain = mips;
            pixels = new Color[w * h];
        }

        public TextureFormat format => textureFormat;
        public override int width { get => texWidth; set => throw new NotSupportedException("Texture2D.width can't be set; use Reinitialize."); }
        public override int height { get => texHeight; set => throw new NotSupportedException("Texture2D.height can't be set; use Reinitialize."); }

        private static int Wrap(int v, int size) => size <= 0 ? 0 : Math.Clamp(v, 0, size - 1);

        public Color GetPixel(int x, int y) => texWidth == 0 || texHeight == 0 ? Color.clear : pixels[Wrap(y, texHeight) * texWidth + Wrap(x, texWidth)];

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= texWidth || y >= texHeight) return;
            pixels[y * texWidth + x] = color;
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > texWidth || y + blockHeight > texHeight)
                throw new ArgumentException("Texture rectangle is out of bounds.");
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(pixels, (y + j) * texWidth + x, result, j * blockWidth, blockWidth);
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height.");
            Array.Copy(colors, pixels, pixels.Length);
        }

        /// <summary>Nothing to upload: the pixels are kept here.</summary>
        public void Apply() { }

        public bool Reinitialize(int width, int height) { Init(width, height, textureFormat, mipChain); return true; }

        public bool Resize(int width, int height) => Reinitialize(width, height);

        /// <summary>Copies a rect of the active render target: the pixels a Blit left in the active render texture; the screen
        /// (and a render texture nothing was blitted into) is never drawn, so its pixels read blank (black, opaque where the format has no alpha).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var blank = HasAlpha(textureFormat) ? Color.clear : Color.black;
            var rt = RenderTexture.active;
            int w = (int)source.width, h = (int)source.height, sx = (int)source.x, sy = (int)source.y;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    SetPixel(destX + x, destY + y, rt != null ? rt.PixelAt(sx + x, sy + y, blank) : blank);
        }

        private static bool HasAlpha(TextureFormat f) => f != TextureFormat.RGB24 && f != TextureFormat.RGB565 && f != TextureFormat.DXT1 && f != TextureFormat.R8 && f != TextureFormat.R16 && f != TextureFormat.RFloat && f != TextureFormat.RHalf && f != TextureFormat.RG16 && f != TextureFormat.RGFloat && f != TextureFormat.RGHalf;

        /// <summary>Encodes the pixels as a PNG (8-bit RGBA, or RGB for formats without alpha).</summary>
        public byte[] EncodeToPNG()
        {
            bool alpha = HasAlpha(textureFormat);
            var png = new MemoryStream();
            new ImageWriter().WritePng(Rows(alpha), texWidth, texHeight, alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, png);
            return png.ToArray();
        }

        /// <summary>Encodes the pixels as a JPEG of that quality (alpha is dropped).</summary>
        public byte[] EncodeToJPG(int quality)
        {
            var jpg = new MemoryStream();
            new ImageWriter().WriteJpg(Rows(false), texWidth, texHeight, StbImageWriteSharp.ColorComponents.RedGreenBlue, jpg, quality);
            return jpg.ToArray();
        }

        /// <summary>The pixels as 8-bit RGB(A) bytes, top row first as image files hold them (row 0 of the pixels is the bottom).</summary>
        private byte[] Rows(bool alpha)
        {
            int n = alpha ? 4 : 3;
            var raw = new byte[texWidth * texHeight * n];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 c = pixels[(texHeight - 1 - i / texWidth) * texWidth + i % texWidth];
                raw[i * n] = c.r; raw[i * n + 1] = c.g; raw[i * n + 2] = c.b;
                if (alpha) raw[i * n + 3] = c.a;
            }
            return raw;
        }

        /// <summary>Decodes a PNG or JPEG into the pixels, resized to the image; false (the texture unchanged) if the bytes are no image.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            Init(image.Width, image.Height, textureFormat == TextureFormat.RGB24 ? TextureFormat.RGB24 : TextureFormat.RGBA32, mipChain);
            for (int i = 0; i < pixels.Length; i++)
            {
                int o = ((texHeight - 1 - i / texWidth) * texWidth + i % texWidth) * 4;
                pixels[i] = new Color32(image.Data[o], image.Data[o + 1], image.Data[o + 2], image.Data[o + 3]);
            }
            return true;
        }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        /// <summary>In world units, around the pivot.</summary>
        public Bounds bounds => new Bounds(new Vector2(rect.width / 2 - pivot.x, rect.height / 2 - pivot.y) / pixelsPerUnit, new Vector3(rect.width, rect.height, 0) / pixelsPerUnit);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
                throw new ArgumentException("Could not create sprite: the rect lies outside the texture.");
            // The pivot is given normalised (0..1) and kept in pixels, as the engine keeps it.
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture.name };
        }
    }

    public partial class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        internal Shader(string name) { this.name = name; }

        /// <summary>Every shader is taken as included in the build: Find hands back one shader object per name.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (shaders)
            {
                if (!shaders.TryGetValue(name, out var s) || s == null) shaders[name] = s = new Shader(name);
                return s;
            }
        }

        /// <summary>A stable id per property name.</summary>
        public static int PropertyToID(string name)
        {
            name ??= "";
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }
    }

    /// <summary>A property bag: values are kept per property id, so names and ids reach the same value.</summary>
    public partial class Material : Object
    {
        private Dictionary<int, float> floats = new Dictionary<int, float>();
        private Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        private Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        private Dictionary<int, Matrix4x4> matrices = new Dictionary<int, Matrix4x4>();
        private HashSet<string> keywords = new HashSet<string>();
        private Shader materialShader;
        private int queue = -1;

        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        public Material(Shader shader) { materialShader = shader; }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            materialShader = source.materialShader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
            keywords = new HashSet<string>(source.keywords);
            queue = source.queue;
        }

        public Shader shader { get => materialShader; set => materialShader = value; }

        /// <summary>The queue set on the material, else the geometry queue (2000).</summary>
        public int renderQueue { get => queue >= 0 ? queue : 2000; set => queue = value; }

        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }

        public Texture mainTexture { get => GetTexture(MainTexId); set => SetTexture(MainTexId, value); }

        public string[] shaderKeywords { get => keywords.ToArray(); set => keywords = new HashSet<string>(value ?? Array.Empty<string>()); }

        private static int Id(string name) => Shader.PropertyToID(name);

        public void SetFloat(string name, float value) => SetFloat(Id(name), value);
        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Id(name));
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out var v) ? v : 0f;

        public void SetInt(string name, int value) => SetFloat(Id(name), value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(Id(name));
        public int GetInt(int nameID) => (int)GetFloat(nameID);

        public void SetColor(string name, Color value) => SetColor(Id(name), value);
        public void SetColor(int nameID, Color value) => vectors[nameID] = value;
        public Color GetColor(string name) => GetColor(Id(name));
        public Color GetColor(int nameID) => vectors.TryGetValue(nameID, out var v) ? (Color)v : new Color(0, 0, 0, 0);

        public void SetVector(string name, Vector4 value) => SetVector(Id(name), value);
        public void SetVector(int nameID, Vector4 value) => vectors[nameID] = value;
        public Vector4 GetVector(string name) => GetVector(Id(name));
        public Vector4 GetVector(int nameID) => vectors.TryGetValue(nameID, out var v) ? v : Vector4.zero;

        public void SetTexture(string name, Texture value) => SetTexture(Id(name), value);
        public void SetTexture(int nameID, Texture value) => textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Id(name));
        public Texture GetTexture(int nameID) => textures.TryGetValue(nameID, out var v) ? v : null;

        public void SetMatrix(string name, Matrix4x4 value) => SetMatrix(Id(name), value);
        public void SetMatrix(int nameID, Matrix4x4 value) => matrices[nameID] = value;

        /// <summary>True once the property holds a value (the shader declares nothing here).</summary>
        public bool HasProperty(string name) => HasProperty(Id(name));
        public bool HasProperty(int nameID) => floats.ContainsKey(nameID) || vectors.ContainsKey(nameID) || textures.ContainsKey(nameID) || matrices.ContainsKey(nameID);
        public bool HasFloat(string name) => HasFloat(Id(name));
        public bool HasFloat(int nameID) => floats.ContainsKey(nameID);
        public bool HasTexture(string name) => HasTexture(Id(name));
        public bool HasTexture(int nameID) => textures.ContainsKey(nameID);

        public void EnableKeyword(string keyword) { if (keyword != null) keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { if (keyword != null) keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) => keyword != null && keywords.Contains(keyword);

        /// <summary>Copies every property value (not the shader or keywords) from another material.</summary>
        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) throw new ArgumentNullException(nameof(mat));
            floats = new Dictionary<int, float>(mat.floats);
            vectors = new Dictionary<int, Vector4>(mat.vectors);
            textures = new Dictionary<int, Texture>(mat.textures);
            matrices = new Dictionary<int, Matrix4x4>(mat.matrices);
        }
    }

    public partial class RenderTexture : Texture
    {
        private static RenderTexture activeTexture;
        private static readonly List<RenderTexture> temporaryPool = new List<RenderTexture>();
        private bool created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            texWidth = width;
            texHeight = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get => activeTexture; set => activeTexture = value; }

        public override int width { get => texWidth; set => texWidth = value; }
        public override int height { get => texHeight; set => texHeight = value; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        private Color[] content;

        /// <summary>Takes a texture's pixels, resampled (nearest) to this texture's size.</summary>
        internal void CopyFrom(Texture source)
        {
            var src = source as Texture2D;
            var srcRt = source as RenderTexture;
            content = new Color[texWidth * texHeight];
            if (src == null && (srcRt == null || srcRt.content == null)) return;
            for (int y = 0; y < texHeight; y++)
                for (int x = 0; x < texWidth; x++)
                {
                    int u = source.width * x / Math.Max(1, texWidth), v = source.height * y / Math.Max(1, texHeight);
                    content[y * texWidth + x] = src != null ? src.GetPixel(u, v) : srcRt.PixelAt(u, v, Color.clear);
                }
        }

        internal Color PixelAt(int x, int y, Color blank) => content == null || x < 0 || y < 0 || x >= texWidth || y >= texHeight || content.Length != texWidth * texHeight ? blank : content[y * texWidth + x];

        public bool Create() { created = true; return true; }
        public void Release() { created = false; content = null; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            lock (temporaryPool)
            {
                var rt = temporaryPool.FirstOrDefault(t => t != null && t.width == width && t.height == height && t.depth == depthBuffer && t.format == format);
                if (rt != null) { temporaryPool.Remove(rt); return rt; }
            }
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => GetTemporary(width, height, depthBuffer, format);

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null) return;
            lock (temporaryPool) if (!temporaryPool.Contains(temp)) temporaryPool.Add(temp);
        }
    }

    /// <summary>The screen: its size is set by the host (default 1920x1080).</summary>
    public static partial class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}
