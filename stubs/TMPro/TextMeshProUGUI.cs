// Stand-in for TextMesh Pro (TMPro): TextMeshProUGUI, the text component of UI canvases; it lays out on its
// RectTransform (required by Graphic) as TMP_Text does and draws nothing.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text { }
}
