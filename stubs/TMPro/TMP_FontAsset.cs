// Stand-in for TextMesh Pro (TMPro): a font asset, referenced by texts and kept; no glyphs are rasterised.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }
}
