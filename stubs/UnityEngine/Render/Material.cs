// Stand-in for the Unity engine (UnityEngine): Material and Shader. Nothing is shaded: a material keeps its
// properties by name and by PropertyToID id, and its keywords; Shader keeps the global values set on it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class Shader : Object
    {
        [NonSerialized] static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        [NonSerialized] static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        [NonSerialized] static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();
        [NonSerialized] static readonly HashSet<string> s_Keywords = new HashSet<string>();

        Shader() { }

        /// <summary>The shader of that name (one per name; there are no shader files here, so every name is found).</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!s_Shaders.TryGetValue(name, out var s) || s == null) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }

        /// <summary>A stable id per property name for the run.</summary>
        public static int PropertyToID(string name)
        {
            if (!s_Ids.TryGetValue(name ?? "", out int id)) s_Ids[name ?? ""] = id = s_Ids.Count + 1;
            return id;
        }

        public bool isSupported { get { return true; } }
        public int maximumLOD { get; set; } = -1;
        /// <summary>
        /// The queue is fixed at 2000 for every shader, whatever the shader declares, because no
        /// shader source is read; Material.renderQueue falls back to this value when it has none of
        /// its own.
        /// </summary>
        public int renderQueue { get { return 2000; } }
        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public static void SetGlobalFloat(string name, float value) { s_Globals[PropertyToID(name)] = value; }
        public static void SetGlobalFloat(int nameID, float value) { s_Globals[nameID] = value; }
        public static void SetGlobalInt(string name, int value) { s_Globals[PropertyToID(name)] = (float)value; }
        public static void SetGlobalInt(int nameID, int value) { s_Globals[nameID] = (float)value; }
        public static void SetGlobalColor(string name, Color value) { s_Globals[PropertyToID(name)] = value; }
        public static void SetGlobalColor(int nameID, Color value) { s_Globals[nameID] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { s_Globals[PropertyToID(name)] = value; }
        public static void SetGlobalVector(int nameID, Vector4 value) { s_Globals[nameID] = value; }
        public static void SetGlobalTexture(string name, Texture value) { s_Globals[PropertyToID(name)] = value; }
        public static void SetGlobalTexture(int nameID, Texture value) { s_Globals[nameID] = value; }
        public static void SetGlobalFloatArray(string name, float[] values) { s_Globals[PropertyToID(name)] = values?.ToArray(); }
        public static void SetGlobalFloatArray(string name, List<float> values) { s_Globals[PropertyToID(name)] = values?.ToArray(); }
        public static void SetGlobalVectorArray(string name, Vector4[] values) { s_Globals[PropertyToID(name)] = values?.ToArray(); }
        public static void SetGlobalVectorArray(string name, List<Vector4> values) { s_Globals[PropertyToID(name)] = values?.ToArray(); }
        public static void SetGlobalVectorArray(int nameID, Vector4[] values) { s_Globals[nameID] = values?.ToArray(); }

        static T Global<T>(int id) { return s_Globals.TryGetValue(id, out var v) && v is T t ? t : default(T); }
        public static float GetGlobalFloat(string name) { return Global<float>(PropertyToID(name)); }
        public static float GetGlobalFloat(int nameID) { return Global<float>(nameID); }
        public static int GetGlobalInt(string name) { return (int)Global<float>(PropertyToID(name)); }
        public static Color GetGlobalColor(string name) { return MaterialValues.AsColor(s_Globals.TryGetValue(PropertyToID(name), out var v) ? v : null); }
        public static Vector4 GetGlobalVector(string name) { return MaterialValues.AsVector(s_Globals.TryGetValue(PropertyToID(name), out var v) ? v : null); }
        public static Texture GetGlobalTexture(string name) { return Global<Texture>(PropertyToID(name)); }
        public static Vector4[] GetGlobalVectorArray(string name) { return Global<Vector4[]>(PropertyToID(name))?.ToArray(); }
        public static float[] GetGlobalFloatArray(string name) { return Global<float[]>(PropertyToID(name))?.ToArray(); }

        public static void EnableKeyword(string keyword) { s_Keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_Keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return s_Keywords.Contains(keyword); }
    }

    internal static class MaterialValues
    {
        internal static Color AsColor(object v) { return v is Color c ? c : v is Vector4 w ? new Color(w.x, w.y, w.z, w.w) : new Color(0f, 0f, 0f, 0f); }
        internal static Vector4 AsVector(object v) { return v is Vector4 w ? w : v is Color c ? new Vector4(c.r, c.g, c.b, c.a) : Vector4.zero; }
    }

    public partial class Material : Object
    {
        [NonSerialized] Dictionary<int, object> m_Values = new Dictionary<int, object>();
        [NonSerialized] HashSet<string> m_Keywords = new HashSet<string>();
        [NonSerialized] object m_ValuesOwner;
        [NonSerialized] int m_RenderQueue = -1;

        public Material(Shader shader) { this.shader = shader; m_ValuesOwner = this; }
        public Material(Material source)
        {
            m_ValuesOwner = this;
            if (source is null) throw new ArgumentNullException(nameof(source));
            name = source.name;
            shader = source.shader;
            m_RenderQueue = source.m_RenderQueue;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }
        public int renderQueue { get { return m_RenderQueue < 0 && shader != null ? shader.renderQueue : m_RenderQueue; } set { m_RenderQueue = value; } }
        /// <summary>
        /// One pass is always reported, where Unity counts the passes the shader declares.
        /// </summary>
        public int passCount { get { return 1; } }
        public bool enableInstancing { get; set; }

        /// <summary>A clone made by Instantiate shares the values until it writes.</summary>
        Dictionary<int, object> Writable()
        {
            if (!ReferenceEquals(m_ValuesOwner, this))
            {
                m_Values = new Dictionary<int, object>(m_Values);
                m_Keywords = new HashSet<string>(m_Keywords);
                m_ValuesOwner = this;
            }
            return m_Values;
        }

        object Value(int id) { return m_Values.TryGetValue(id, out var v) ? v : null; }
        void Set(int id, object value) { Writable()[id] = value; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        /// <summary>
        /// This only tells whether the property was set on this material (or copied into it), while
        /// Unity answers whether the shader declares it, so an unset property of a real shader
        /// gives false here.
        /// </summary>
        public bool HasProperty(string name) { return m_Values.ContainsKey(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return m_Values.ContainsKey(nameID); }

        public void SetFloat(string name, float value) { Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { Set(nameID, value); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return Value(nameID) is float f ? f : 0f; }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        /// <summary>
        /// Integers are kept as floats here, so values beyond 2^24 lose precision (16777217 reads
        /// back as 16777216), unlike Unity, whose Integer properties hold full 32-bit ints.
        /// </summary>
        public void SetInteger(string name, int value) { SetFloat(name, value); }
        public void SetInteger(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInteger(string name) { return (int)GetFloat(name); }
        public int GetInteger(int nameID) { return (int)GetFloat(nameID); }
        public void SetColor(string name, Color value) { Set(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { Set(nameID, value); }
        public Color GetColor(string name) { return MaterialValues.AsColor(Value(Shader.PropertyToID(name))); }
        public Color GetColor(int nameID) { return MaterialValues.AsColor(Value(nameID)); }
        public void SetVector(string name, Vector4 value) { Set(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { Set(nameID, value); }
        public Vector4 GetVector(string name) { return MaterialValues.AsVector(Value(Shader.PropertyToID(name))); }
        public Vector4 GetVector(int nameID) { return MaterialValues.AsVector(Value(nameID)); }
        public void SetTexture(string name, Texture value) { Set(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { Set(nameID, value); }
        public Texture GetTexture(string name) { return Value(Shader.PropertyToID(name)) as Texture; }
        public Texture GetTexture(int nameID) { return Value(nameID) as Texture; }
        public void SetFloatArray(string name, float[] values) { Set(Shader.PropertyToID(name), values?.ToArray()); }
        public float[] GetFloatArray(string name) { return (Value(Shader.PropertyToID(name)) as float[])?.ToArray(); }
        public void SetVectorArray(string name, Vector4[] values) { Set(Shader.PropertyToID(name), values?.ToArray()); }
        public Vector4[] GetVectorArray(string name) { return (Value(Shader.PropertyToID(name)) as Vector4[])?.ToArray(); }

        Vector4 ST(string name) { object v = Value(Shader.PropertyToID(name + "_ST")); return v == null ? new Vector4(1f, 1f, 0f, 0f) : (Vector4)v; }
        public Vector2 GetTextureOffset(string name) { Vector4 st = ST(name); return new Vector2(st.z, st.w); }
        public Vector2 GetTextureScale(string name) { Vector4 st = ST(name); return new Vector2(st.x, st.y); }
        public void SetTextureOffset(string name, Vector2 value) { Vector4 st = ST(name); Set(Shader.PropertyToID(name + "_ST"), new Vector4(st.x, st.y, value.x, value.y)); }
        public void SetTextureScale(string name, Vector2 value) { Vector4 st = ST(name); Set(Shader.PropertyToID(name + "_ST"), new Vector4(value.x, value.y, st.z, st.w)); }

        public string[] shaderKeywords
        {
            get { return m_Keywords.ToArray(); }
            set { Writable(); m_Keywords.Clear(); if (value != null) m_Keywords.UnionWith(value); }
        }
        public void EnableKeyword(string keyword) { Writable(); m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { Writable(); m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }

        /// <summary>
        /// Nothing is bound for drawing, and any pass index is accepted, where Unity sets up the
        /// shader pass for rendering and fails for a pass that does not exist.
        /// </summary>
        public bool SetPass(int pass) { return true; }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat is null) throw new ArgumentNullException(nameof(mat));
            var values = Writable();
            foreach (var pair in mat.m_Values) values[pair.Key] = pair.Value is Array a ? a.Clone() : pair.Value;
            m_Keywords.UnionWith(mat.m_Keywords);
        }

        /// <summary>Blends the floats and colours of two materials into this one.</summary>
        public void Lerp(Material start, Material end, float t)
        {
            var values = Writable();
            foreach (var pair in start.m_Values)
            {
                object b = end.Value(pair.Key);
                if (pair.Value is float fa && b is float fb) values[pair.Key] = Mathf.Lerp(fa, fb, t);
                else if (pair.Value is Color ca && b is Color cb) values[pair.Key] = Color.Lerp(ca, cb, t);
                else if (pair.Value is Vector4 va && b is Vector4 vb) values[pair.Key] = Vector4.Lerp(va, vb, t);
            }
        }
    }
}
