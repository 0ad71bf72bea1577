// Stand-in for TextMesh Pro (TMPro): TextMeshProUGUI, the text component of UI canvases; it lays out on its
// RectTransform as TMP_Text does and draws nothing.
using UnityEngine;

namespace TMPro
{
    [RequireComponent(typeof(RectTransform))]
    public class TextMeshProUGUI : TMP_Text { }
}
