// Stand-in for the Unity engine (UnityEngine): TextMesh (3D text that keeps its text and look, drawing nothing)
// and Font (a font asset by name).
using System;

namespace UnityEngine
{
    public enum TextAlignment { Left = 0, Center = 1, Right = 2 }

    public sealed partial class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }

        public int fontSize { get; set; } = 16;
        public bool dynamic { get { return true; } }
        public int lineHeight { get { return fontSize; } }
        public Material material { get; set; }
        public string[] fontNames { get; set; } = new string[0];
        /// <summary>
        /// No font data is read: every character counts as present, and the installed font list is
        /// empty, where Unity checks the font and lists the system's fonts.
        /// </summary>
        public bool HasCharacter(char c) { return true; }
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font(fontname) { fontSize = size }; }
        public static string[] GetOSInstalledFontNames() { return new string[0]; }
    }

    public sealed partial class TextMesh : Component
    {
        [SerializeField] string m_Text = "Hello World";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize;
        [SerializeField] FontStyle m_FontStyle;
        [SerializeField] float m_OffsetZ, m_CharacterSize = 1f, m_LineSpacing = 1f, m_TabSize = 4f;
        [SerializeField] TextAnchor m_Anchor = TextAnchor.UpperLeft;
        [SerializeField] TextAlignment m_Alignment = TextAlignment.Left;
        [SerializeField] bool m_RichText = true;
        [SerializeField] Color m_Color = Color.white;

        public string text { get { return m_Text; } set { m_Text = value; } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
        public float offsetZ { get { return m_OffsetZ; } set { m_OffsetZ = value; } }
        public float characterSize { get { return m_CharacterSize; } set { m_CharacterSize = value; } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
        public float tabSize { get { return m_TabSize; } set { m_TabSize = value; } }
        public TextAnchor anchor { get { return m_Anchor; } set { m_Anchor = value; } }
        public TextAlignment alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public bool richText { get { return m_RichText; } set { m_RichText = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }
}
