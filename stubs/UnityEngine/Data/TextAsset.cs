// Stand-in for the Unity engine (UnityEngine): TextAsset, a text or binary file of the project (Resources.Load gives
// one for a .txt/.csv/.json/.bytes/.xml file under AssetRegistry.RootFolder).
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        string m_Text;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes, string name) { m_Bytes = bytes; m_Name = name; }

        internal static TextAsset FromFile(string path) { return new TextAsset(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path)); }

        public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }

        /// <summary>The bytes read as text (UTF-8 unless a byte order mark says otherwise).</summary>
        public string text
        {
            get
            {
                if (m_Text == null)
                    using (var reader = new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true)) m_Text = reader.ReadToEnd();
                return m_Text;
            }
        }

        public override string ToString() { return text; }
    }
}
