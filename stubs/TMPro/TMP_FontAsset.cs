// Stand-in for TextMesh Pro (TMPro): a font asset, referenced by texts and kept; no glyphs are rasterised. A text
// that was given none uses the default one, as TMP's settings give every new text.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        static TMP_FontAsset s_Default;

        internal static TMP_FontAsset Default
        {
            get
            {
                if (s_Default == null) { s_Default = CreateInstance<TMP_FontAsset>(); s_Default.name = "LiberationSans SDF"; }
                return s_Default;
            }
        }
    }
}
