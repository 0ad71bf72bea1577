// Stand-in for the Unity engine (UnityEngine): Texture, Texture2D (its pixels kept in memory: Get/SetPixel(s),
// raw data in the 8-bit formats) and RenderTexture (a size only; nothing is rendered into it).
using System;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, RG16 = 62 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGBFloat = 11, RFloat = 14, R8 = 16, RGBAUShort = 17 }

    public partial class Texture : Object
    {
        [SerializeField] protected int m_Width, m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get { return wrapModeU; } set { wrapModeU = wrapModeV = value; } }
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        /// <summary>
        /// Always 1 here, as only one pixel array is kept; in Unity a texture made with a mip chain
        /// reports every level it has.
        /// </summary>
        public int mipmapCount { get { return 1; } }
        /// <summary>
        /// Always true here, even after Apply with makeNoLongerReadable; in Unity that call frees
        /// the CPU copy, and reading pixels afterwards fails.
        /// </summary>
        public bool isReadable { get { return true; } }
        public Vector2 texelSize { get { return new Vector2(m_Width == 0 ? 0f : 1f / m_Width, m_Height == 0 ? 0f : 1f / m_Height); } }
        /// <summary>
        /// Zero here, as no GPU texture exists; Unity returns the pointer to the native graphics
        /// resource.
        /// </summary>
        public IntPtr GetNativeTexturePtr() { return IntPtr.Zero; }
    }

    public sealed partial class Texture2D : Texture
    {
        [NonSerialized] Color[] m_Pixels;
        [NonSerialized] object m_PixelsOwner;
        [NonSerialized] static Texture2D s_White, s_Black, s_Gray;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = width; m_Height = height; format = textureFormat;
            m_Pixels = new Color[Math.Max(0, width * height)];
            m_PixelsOwner = this;
        }

        public TextureFormat format { get; private set; }
        public override int width { get { return m_Width; } set { throw new Exception("Can't set width of a Texture2D: use Reinitialize."); } }
        public override int height { get { return m_Height; } set { throw new Exception("Can't set height of a Texture2D: use Reinitialize."); } }

        public static Texture2D whiteTexture { get { return s_White ?? (s_White = Filled("UnityWhite", Color.white)); } }
        public static Texture2D blackTexture { get { return s_Black ?? (s_Black = Filled("UnityBlack", new Color(0f, 0f, 0f, 0f))); } }
        public static Texture2D grayTexture { get { return s_Gray ?? (s_Gray = Filled("UnityGrey", new Color(0.5f, 0.5f, 0.5f, 0.5f))); } }

        static Texture2D Filled(string name, Color c)
        {
            var t = new Texture2D(4, 4) { name = name };
            for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = c;
            return t;
        }

        /// <summary>A clone made by Instantiate shares the pixel array until it writes.</summary>
        Color[] Writable()
        {
            if (!ReferenceEquals(m_PixelsOwner, this)) { m_Pixels = (Color[])m_Pixels.Clone(); m_PixelsOwner = this; }
            return m_Pixels;
        }

        static int Wrap(int v, int size, TextureWrapMode mode)
        {
            if (size <= 0) return 0;
            if (mode == TextureWrapMode.Repeat) return ((v % size) + size) % size;
            return Math.Min(Math.Max(v, 0), size - 1);
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Pixels.Length == 0) return Color.clear;
            return m_Pixels[Wrap(y, m_Height, wrapModeV) * m_Width + Wrap(x, m_Width, wrapModeU)];
        }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            return Color.Lerp(Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx), Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx), fy);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Writable()[y * m_Width + x] = color;
        }

        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }
        /// <summary>
        /// The mip level is ignored: the full-size pixels come back, where Unity returns that
        /// level's smaller array.
        /// </summary>
        public Color[] GetPixels(int miplevel) { return GetPixels(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) result[j * blockWidth + i] = GetPixel(x + i, y + j);
            return result;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }
        public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        public Color32[] GetPixels32() { return Array.ConvertAll(m_Pixels, c => (Color32)c); }
        public void SetPixels32(Color32[] colors) { SetPixels(Array.ConvertAll(colors, c => (Color)c)); }

        /// <summary>
        /// Does nothing here, since the pixels live only in m_Pixels; Unity uploads them to the
        /// GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public bool Reinitialize(int width, int height) { return Reinitialize(width, height, format, false); }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Width = width; m_Height = height; this.format = format;
            m_Pixels = new Color[Math.Max(0, width * height)];
            m_PixelsOwner = this;
            return true;
        }
        public bool Resize(int width, int height) { return Reinitialize(width, height); }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { return Reinitialize(width, height, format, hasMipMap); }

        /// <summary>Bytes per pixel of the 8-bit formats that raw data is read and written in.</summary>
        int BytesPerPixel
        {
            get
            {
                switch (format)
                {
                    case TextureFormat.Alpha8: case TextureFormat.R8: return 1;
                    case TextureFormat.RG16: return 2;
                    case TextureFormat.RGB24: return 3;
                    case TextureFormat.RGBA32: case TextureFormat.ARGB32: case TextureFormat.BGRA32: return 4;
                    // Only the 8-bit formats are kept, so any other format throws here; Unity
                    // loads and returns raw data in any format.
                    default: throw new NotSupportedException("Raw texture data in format " + format + " isn't kept by this stand-in.");
                }
            }
        }

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel;
            if (data == null || data.Length < m_Width * m_Height * bpp) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            var px = Writable();
            for (int i = 0; i < px.Length; i++)
            {
                int o = i * bpp;
                float B(int k) { return data[o + k] / 255f; }
                switch (format)
                {
                    case TextureFormat.Alpha8: px[i] = new Color(1f, 1f, 1f, B(0)); break;
                    case TextureFormat.R8: px[i] = new Color(B(0), 0f, 0f, 1f); break;
                    case TextureFormat.RG16: px[i] = new Color(B(0), B(1), 0f, 1f); break;
                    case TextureFormat.RGB24: px[i] = new Color(B(0), B(1), B(2), 1f); break;
                    case TextureFormat.RGBA32: px[i] = new Color(B(0), B(1), B(2), B(3)); break;
                    case TextureFormat.ARGB32: px[i] = new Color(B(1), B(2), B(3), B(0)); break;
                    case TextureFormat.BGRA32: px[i] = new Color(B(2), B(1), B(0), B(3)); break;
                }
            }
        }

        public byte[] GetRawTextureData()
        {
            int bpp = BytesPerPixel;
            var data = new byte[m_Pixels.Length * bpp];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color32 c = m_Pixels[i];
                byte[] v;
                switch (format)
                {
                    case TextureFormat.Alpha8: v = new[] { c.a }; break;
                    case TextureFormat.R8: v = new[] { c.r }; break;
                    case TextureFormat.RG16: v = new[] { c.r, c.g }; break;
                    case TextureFormat.RGB24: v = new[] { c.r, c.g, c.b }; break;
                    case TextureFormat.ARGB32: v = new[] { c.a, c.r, c.g, c.b }; break;
                    case TextureFormat.BGRA32: v = new[] { c.b, c.g, c.r, c.a }; break;
                    default: v = new[] { c.r, c.g, c.b, c.a }; break;
                }
                Buffer.BlockCopy(v, 0, data, i * bpp, bpp);
            }
            return data;
        }
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width; m_Height = height; this.depth = depth; this.format = format;
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool useMipMap { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool IsCreated() { return m_Created; }
        [NonSerialized] bool m_Created;
        /// <summary>
        /// Only sets a flag: nothing is allocated, unlike Unity, which creates the GPU resource
        /// here.
        /// </summary>
        public bool Create() { m_Created = true; return true; }
        public void Release() { m_Created = false; }
        public void DiscardContents() { }

        public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0); }
        /// <summary>
        /// Always a new texture here; Unity reuses a pooled one of matching size and format when it
        /// can, and its ReleaseTemporary returns the texture to that pool rather than only
        /// releasing it.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return new RenderTexture(width, height, depthBuffer, format); }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) temp.Release(); }
    }
}
