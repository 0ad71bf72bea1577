// Stand-in for the Unity engine (UnityEngine): Renderer and SpriteRenderer. They draw nothing; they keep their
// material(s), sorting, sprite, colour and flips, and give their bounds in world space.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }
    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }
    public enum SpriteTileMode { Continuous = 0, Adaptive = 1 }

    public partial class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials;
        [SerializeField] int m_SortingOrder;
        [SerializeField] string m_SortingLayerName = "Default";
        [NonSerialized] Material m_Instanced;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        /// <summary>
        /// This only means enabled and active in the hierarchy, while Unity's isVisible means some
        /// camera sees the renderer, so it is true here even off screen.
        /// </summary>
        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        /// <summary>
        /// A name not yet known becomes a new layer through SortingLayer.NameToID; in Unity the
        /// layers come only from the project settings, so naming one never creates it.
        /// </summary>
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = SortingLayer.IDToName(SortingLayer.NameToID(value)); } }
        public int sortingLayerID { get { return SortingLayer.NameToID(m_SortingLayerName); } set { m_SortingLayerName = SortingLayer.IDToName(value); } }

        /// <summary>The material a renderer of this kind has when none was given (Unity's built-in default).</summary>
        internal virtual Material DefaultMaterial { get { return null; } }

        public Material[] sharedMaterials
        {
            get { return (Material[])(m_Materials ?? (m_Materials = new[] { DefaultMaterial })).Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material sharedMaterial
        {
            get { var m = sharedMaterials; return m.Length > 0 ? m[0] : null; }
            set { var m = sharedMaterials; if (m.Length == 0) m = new Material[1]; m[0] = value; m_Materials = m; }
        }

        /// <summary>The renderer's own copy of its material, made on first use as Unity does.</summary>
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (shared == null || ReferenceEquals(shared, m_Instanced)) return shared;
                m_Instanced = new Material(shared) { name = shared.name + " (Instance)" };
                sharedMaterial = m_Instanced;
                return m_Instanced;
            }
            set { sharedMaterial = value; m_Instanced = value; }
        }

        public Material[] materials
        {
            get { var m = sharedMaterials; for (int i = 0; i < m.Length; i++) if (m[i] != null) m[i] = new Material(m[i]); m_Materials = m; return (Material[])m.Clone(); }
            set { sharedMaterials = value; }
        }

        /// <summary>
        /// A zero-size box at the position is given for every kind that does not override this,
        /// where Unity takes the box from the drawn mesh.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        /// <summary>
        /// Always empty here; Unity gives the mesh's box in local space.
        /// </summary>
        public Bounds localBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }

        /// <summary>The world-space box around a local box of a transform (its eight corners, transformed).</summary>
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 e = size * 0.5f;
            var b = new Bounds(t.TransformPoint(center - e), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }
    }

    public partial class SpriteRenderer : Renderer
    {
        [NonSerialized] static Material s_Default;

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_FlipX, m_FlipY;
        [SerializeField] SpriteDrawMode m_DrawMode;
        [SerializeField] Vector2 m_Size = Vector2.one;
        [SerializeField] SpriteMaskInteraction m_MaskInteraction;
        [SerializeField] SpriteTileMode m_TileMode;
        [SerializeField] float m_AdaptiveModeThreshold = 0.5f;

        internal override Material DefaultMaterial
        {
            get { return s_Default ?? (s_Default = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default", mainTexture = Texture2D.whiteTexture }); }
        }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; if (m_DrawMode == SpriteDrawMode.Simple && value != null) m_Size = (Vector2)value.bounds.size; }
        }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public bool flipX { get { return m_FlipX; } set { m_FlipX = value; } }
        public bool flipY { get { return m_FlipY; } set { m_FlipY = value; } }
        public SpriteDrawMode drawMode { get { return m_DrawMode; } set { m_DrawMode = value; } }
        public Vector2 size { get { return m_Size; } set { m_Size = value; } }
        public SpriteMaskInteraction maskInteraction { get { return m_MaskInteraction; } set { m_MaskInteraction = value; } }
        public SpriteTileMode tileMode { get { return m_TileMode; } set { m_TileMode = value; } }
        public float adaptiveModeThreshold { get { return m_AdaptiveModeThreshold; } set { m_AdaptiveModeThreshold = value; } }

        public override Bounds bounds
        {
            get
            {
                if (m_Sprite == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = m_Sprite.bounds;
                Vector3 c = local.center, s = local.size;
                if (m_DrawMode != SpriteDrawMode.Simple) s = new Vector3(m_Size.x, m_Size.y, s.z);
                if (m_FlipX) c.x = -c.x;
                if (m_FlipY) c.y = -c.y;
                return WorldBox(transform, c, s);
            }
        }
    }

    /// <summary>Sorting layers by name; "Default" is 0 and others get ids as they are first named.</summary>
    public struct SortingLayer
    {
        [NonSerialized] static readonly List<string> s_Names = new List<string> { "Default" };

        public int id { get; private set; }
        public string name { get { return IDToName(id); } }
        public int value { get { return s_Names.IndexOf(name); } }

        public static SortingLayer[] layers
        {
            get { var a = new SortingLayer[s_Names.Count]; for (int i = 0; i < a.Length; i++) a[i] = new SortingLayer { id = i }; return a; }
        }

        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            int i = s_Names.IndexOf(name);
            if (i < 0) { s_Names.Add(name); i = s_Names.Count - 1; }
            return i;
        }

        public static string IDToName(int id) { return id >= 0 && id < s_Names.Count ? s_Names[id] : "Default"; }
        public static int GetLayerValueFromID(int id) { return id >= 0 && id < s_Names.Count ? id : 0; }
        public static int GetLayerValueFromName(string name) { return NameToID(name); }
        public static bool IsValid(int id) { return id >= 0 && id < s_Names.Count; }
    }
}
