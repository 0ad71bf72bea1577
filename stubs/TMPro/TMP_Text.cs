// Stand-in for TextMesh Pro (TMPro): TMP_Text, the base of TMP's text components, a UI MaskableGraphic. Its
// settings are kept in serialized fields, so Instantiate copies them; nothing is drawn. Sizes come from a plain
// metric: every character advances CharWidth × font size, every line is LineHeight × font size; lines break at
// '\n' and, with word wrapping, at the last space before the rectangle's inner width (rect less margins).
// Rich-text tags are stripped (<br> is a line break, <sprite...> one visible character), "\n" written as two
// characters is a line break as in TMP. ForceMeshUpdate (or reading textInfo after a change) lays the characters
// out into textInfo, with 4 vertices (BL, TL, TR, BR) and 4 colours per visible character, so callers that move
// or recolour characters find them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public const float CharWidth = 0.5f, LineHeight = 1.2f;

        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Color m_fontColor = Color.white;
        [SerializeField] protected float m_fontSize = 36f, m_fontSizeMin = 18f, m_fontSizeMax = 72f;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected bool m_isRichText = true, m_enableWordWrapping = true, m_parseCtrlCharacters = true;
        [SerializeField] protected Vector4 m_margin;

        [NonSerialized] TMP_TextInfo m_textInfo;
        [NonSerialized] bool m_dirty = true;
        [NonSerialized] Rect m_laidRect;

        void Set<T>(ref T field, T value) { if (!EqualityComparer<T>.Default.Equals(field, value)) { field = value; m_dirty = true; } }

        public virtual string text { get { return m_text; } set { Set(ref m_text, value); } }
        public TMP_FontAsset font { get { return m_fontAsset != null ? m_fontAsset : TMP_FontAsset.Default; } set { Set(ref m_fontAsset, value); } }
        public override Color color { get { return m_fontColor; } set { m_fontColor = value; } }
        /// <summary>The size in use: with auto-sizing, the largest size between min and max whose text fits the rectangle.</summary>
        public float fontSize { get { return m_enableAutoSizing ? AutoSize() : m_fontSize; } set { Set(ref m_fontSize, value); } }
        public float fontSizeMin { get { return m_fontSizeMin; } set { Set(ref m_fontSizeMin, value); } }
        public float fontSizeMax { get { return m_fontSizeMax; } set { Set(ref m_fontSizeMax, value); } }
        public bool enableAutoSizing { get { return m_enableAutoSizing; } set { Set(ref m_enableAutoSizing, value); } }
        public TextAlignmentOptions alignment { get { return m_textAlignment; } set { Set(ref m_textAlignment, value); } }
        public TextOverflowModes overflowMode { get { return m_overflowMode; } set { Set(ref m_overflowMode, value); } }

        // ---- Parsing -------------------------------------------------------------------------------------------------

        struct Glyph { public char c; public int index, length; }

        List<Glyph> Parse(string source)
        {
            var list = new List<Glyph>();
            for (int i = 0; source != null && i < source.Length; i++)
            {
                char c = source[i];
                if (m_parseCtrlCharacters && c == '\\' && i + 1 < source.Length && source[i + 1] == 'n')
                {
                    list.Add(new Glyph { c = '\n', index = i++, length = 2 });
                    continue;
                }
                int end = m_isRichText && c == '<' ? source.IndexOf('>', i + 1) : -1;
                string tag = end < 0 ? "" : source.Substring(i + 1, end - i - 1).Trim().ToLowerInvariant().TrimStart('/');
                if (end > i && tag.Length > 0 && (char.IsLetter(tag[0]) || tag[0] == '#'))
                {
                    if (tag == "br") list.Add(new Glyph { c = '\n', index = i, length = end - i + 1 });
                    else if (tag.StartsWith("sprite")) list.Add(new Glyph { c = '\uE000', index = i, length = end - i + 1 });
                    i = end;
                    continue;
                }
                list.Add(new Glyph { c = c, index = i, length = 1 });
            }
            return list;
        }

        // ---- Layout --------------------------------------------------------------------------------------------------

        /// <summary>Start index of each line of glyphs, breaking at '\n' and (when wrapWidth is finite) at spaces.</summary>
        static List<int> BreakLines(List<Glyph> glyphs, float charW, float wrapWidth)
        {
            var starts = new List<int>();
            if (glyphs.Count == 0) return starts;
            starts.Add(0);
            int maxCols = float.IsInfinity(wrapWidth) ? int.MaxValue : Math.Max(1, (int)Math.Floor(wrapWidth / charW + 1e-3f));
            int lineStart = 0, lastSpace = -1;
            for (int i = 0; i < glyphs.Count; i++)
            {
                char c = glyphs[i].c;
                if (c == '\n') { lineStart = i + 1; lastSpace = -1; starts.Add(lineStart); continue; }
                if (i - lineStart >= maxCols && !char.IsWhiteSpace(c))
                {
                    lineStart = lastSpace >= lineStart ? lastSpace + 1 : i;
                    lastSpace = -1;
                    starts.Add(lineStart);
                }
                if (char.IsWhiteSpace(c)) lastSpace = i;
            }
            return starts;
        }

        /// <summary>Number of glyphs of a line that take width (without its break and trailing spaces).</summary>
        static int LineColumns(List<Glyph> glyphs, List<int> starts, int line)
        {
            int from = starts[line], to = line + 1 < starts.Count ? starts[line + 1] : glyphs.Count;
            while (to > from && char.IsWhiteSpace(glyphs[to - 1].c)) to--;
            return to - from;
        }

        static Vector2 Measure(List<Glyph> glyphs, float size, float wrapWidth)
        {
            var starts = BreakLines(glyphs, size * CharWidth, wrapWidth);
            int cols = 0;
            for (int l = 0; l < starts.Count; l++) cols = Math.Max(cols, LineColumns(glyphs, starts, l));
            return new Vector2(cols * size * CharWidth, starts.Count * size * LineHeight);
        }

        Rect LayoutRect { get { return transform is RectTransform r ? r.rect : new Rect(0f, 0f, float.PositiveInfinity, float.PositiveInfinity); } }
        float InnerWidth(Rect r) { return r.width - m_margin.x - m_margin.z; }
        float InnerHeight(Rect r) { return r.height - m_margin.y - m_margin.w; }
        float WrapWidth(Rect r) { return m_enableWordWrapping ? InnerWidth(r) : float.PositiveInfinity; }

        bool Fits(List<Glyph> glyphs, float size, Rect r)
        {
            Vector2 s = Measure(glyphs, size, WrapWidth(r));
            return s.y <= InnerHeight(r) + 1e-3f && (m_enableWordWrapping || s.x <= InnerWidth(r) + 1e-3f);
        }

        float AutoSize()
        {
            var glyphs = Parse(m_text);
            Rect r = LayoutRect;
            float lo = Math.Min(m_fontSizeMin, m_fontSizeMax), hi = m_fontSizeMax;
            if (Fits(glyphs, hi, r)) return hi;
            if (!Fits(glyphs, lo, r)) return lo;
            for (int i = 0; i < 16; i++)
            {
                float mid = (lo + hi) * 0.5f;
                if (Fits(glyphs, mid, r)) lo = mid; else hi = mid;
            }
            return (float)Math.Floor(lo * 100f) / 100f;
        }

        /// <summary>The text overflows its rectangle while the overflow mode cuts it (Truncate, Ellipsis).</summary>
        public bool isTextTruncated
        {
            get
            {
                return (m_overflowMode == TextOverflowModes.Truncate || m_overflowMode == TextOverflowModes.Ellipsis)
                    && !Fits(Parse(m_text), fontSize, LayoutRect);
            }
        }

        /// <summary>As TMP: at fontSizeMax when auto-sizing; width unwrapped, height wrapped at the inner width.</summary>
        public float preferredWidth
        {
            get { return Measure(Parse(m_text), m_enableAutoSizing ? m_fontSizeMax : m_fontSize, float.PositiveInfinity).x + m_margin.x + m_margin.z; }
        }
        public float preferredHeight
        {
            get { return Measure(Parse(m_text), m_enableAutoSizing ? m_fontSizeMax : m_fontSize, WrapWidth(LayoutRect)).y + m_margin.y + m_margin.w; }
        }

        // ---- Mesh ----------------------------------------------------------------------------------------------------

        /// <summary>The laid-out characters; laid out again when the text, a setting or the rectangle changed since.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null || m_dirty || !LayoutRect.Equals(m_laidRect)) ForceMeshUpdate();
                return m_textInfo;
            }
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            TMP_TextInfo info = m_textInfo ?? (m_textInfo = new TMP_TextInfo());
            Rect r = LayoutRect;
            m_laidRect = r;
            m_dirty = false;
            var glyphs = Parse(m_text);
            float size = fontSize, charW = size * CharWidth, lineH = size * LineHeight;
            var starts = BreakLines(glyphs, charW, WrapWidth(r));
            int n = glyphs.Count, lines = starts.Count;
            float innerW = InnerWidth(r), height = lines * lineH;
            bool open = float.IsInfinity(r.width);
            if (open) { innerW = 0f; for (int l = 0; l < lines; l++) innerW = Math.Max(innerW, LineColumns(glyphs, starts, l) * charW); }
            int h = (int)m_textAlignment & 0xFF, v = (int)m_textAlignment & 0xFF00;
            float left = open ? 0f : r.xMin + m_margin.x, top;
            if (open) top = 0f;
            else if (v == 0x100) top = r.yMax - m_margin.y;
            else if (v == 0x400) top = r.yMin + m_margin.w + height;
            else top = (r.yMax - m_margin.y + r.yMin + m_margin.w + height) * 0.5f;

            int capacity = 8; // as TMP, room for every character of the source text, tags included
            while (capacity < Math.Max(n, (m_text ?? "").Length)) capacity *= 2;
            if (info.characterInfo.Length < capacity) info.characterInfo = new TMP_CharacterInfo[capacity];
            else Array.Clear(info.characterInfo, 0, info.characterInfo.Length);
            int vertexRoom = 4 * info.characterInfo.Length;
            var mesh = new TMP_MeshInfo { vertices = new Vector3[vertexRoom], colors32 = new Color32[vertexRoom] };
            Color32 col = m_fontColor;
            int visible = 0;
            for (int l = 0; l < lines; l++)
            {
                int from = starts[l], to = l + 1 < lines ? starts[l + 1] : n;
                float lineW = LineColumns(glyphs, starts, l) * charW;
                float x0 = left + (h == 2 ? (innerW - lineW) * 0.5f : h == 4 ? innerW - lineW : 0f);
                float lineTop = top - l * lineH, bottom = lineTop - lineH;
                for (int i = from; i < to; i++)
                {
                    char c = glyphs[i].c;
                    float x = x0 + (i - from) * charW;
                    var ci = new TMP_CharacterInfo
                    {
                        character = c, index = glyphs[i].index, stringLength = glyphs[i].length, vertexIndex = 4 * visible, lineNumber = l, isVisible = !char.IsWhiteSpace(c),
                        vertex_BL = new TMP_Vertex { position = new Vector3(x, bottom, 0f), color = col },
                        vertex_TL = new TMP_Vertex { position = new Vector3(x, lineTop, 0f), color = col },
                        vertex_TR = new TMP_Vertex { position = new Vector3(x + charW, lineTop, 0f), color = col },
                        vertex_BR = new TMP_Vertex { position = new Vector3(x + charW, bottom, 0f), color = col }
                    };
                    if (ci.isVisible)
                    {
                        int vi = 4 * visible++;
                        mesh.vertices[vi] = ci.vertex_BL.position; mesh.vertices[vi + 1] = ci.vertex_TL.position;
                        mesh.vertices[vi + 2] = ci.vertex_TR.position; mesh.vertices[vi + 3] = ci.vertex_BR.position;
                        for (int k = 0; k < 4; k++) mesh.colors32[vi + k] = col;
                    }
                    info.characterInfo[i] = ci;
                }
            }
            mesh.vertexCount = 4 * visible;
            info.meshInfo = new[] { mesh };
            info.characterCount = n;
            info.lineCount = lines;
        }

        /// <summary>Nothing is drawn: the changed vertex data stays in textInfo.</summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
    }
}
