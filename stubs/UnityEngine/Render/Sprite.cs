// Stand-in for the Unity engine (UnityEngine): Sprite, a rectangle of a texture with a pivot and a pixels-per-unit
// scale; its bounds are computed from them as Unity does.
namespace UnityEngine
{
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum SpritePackingMode { Tight = 0, Rectangle = 1 }

    public sealed partial class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;
        float m_PixelsPerUnit = 100f;
        Vector4 m_Border;

        Sprite() { }

        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }
        /// <summary>
        /// The texture rectangle always equals the sprite rectangle and the offset is zero, as for
        /// an unpacked sprite, while Unity's tight packing can make them differ.
        /// </summary>
        public Rect textureRect { get { return m_Rect; } }
        public Vector2 textureRectOffset { get { return Vector2.zero; } }
        /// <summary>The pivot in pixels from the rectangle's bottom-left corner.</summary>
        public Vector2 pivot { get { return m_Pivot; } }
        public float pixelsPerUnit { get { return m_PixelsPerUnit; } }
        public Vector4 border { get { return m_Border; } }
        public bool packed { get { return false; } }
        public Texture2D associatedAlphaSplitTexture { get { return null; } }

        public Bounds bounds
        {
            get
            {
                float ppu = m_PixelsPerUnit == 0f ? 1f : m_PixelsPerUnit;
                var size = new Vector3(m_Rect.width / ppu, m_Rect.height / ppu, 0.2f);
                var center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / ppu, (m_Rect.height * 0.5f - m_Pivot.y) / ppu, 0f);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero, false); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero, false); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero, false); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero, false); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border, false); }

        /// <summary>A sprite over a texture rectangle; the pivot is given relative to the rectangle (0..1).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
        {
            // The extrude, mesh type and fallback physics shape arguments are ignored, since no
            // mesh or physics shape is built.
            return new Sprite
            {
                m_Texture = texture, m_Rect = rect, m_PixelsPerUnit = pixelsPerUnit, m_Border = border,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
            };
        }
    }
}
