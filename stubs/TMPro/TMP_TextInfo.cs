// Stand-in for TextMesh Pro (TMPro): the per-character and per-mesh data that a text fills when its mesh is
// generated (TMP_Text.ForceMeshUpdate). As in TMP the arrays keep spare room: their Length may exceed
// characterCount, and a text's TMP_TextInfo object stays the same across updates.
using UnityEngine;

namespace TMPro
{
    public class TMP_TextInfo
    {
        public int characterCount, lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[1];
    }

    public struct TMP_Vertex
    {
        public Vector3 position;
        public Color32 color;
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        /// <summary>index: position in the source text, stringLength: how many of its characters this one takes;
        /// vertexIndex: first of its 4 vertices (BL, TL, TR, BR) in meshInfo.</summary>
        public int index, stringLength, vertexIndex, materialReferenceIndex, lineNumber;
        public bool isVisible;
        public TMP_Vertex vertex_BL, vertex_TL, vertex_TR, vertex_BR;
    }

    public struct TMP_MeshInfo
    {
        public int vertexCount;
        public Vector3[] vertices;
        public Color32[] colors32;
    }
}
