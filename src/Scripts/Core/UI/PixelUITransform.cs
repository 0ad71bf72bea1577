using UnityEngine;

/// <summary> The interface's counterpart of PixelTransform: keeps a UI element's anchored position on whole pixels. </summary>
[RequireComponent(typeof(RectTransform))]
public class PixelUITransform : MonoBehaviour
{
    private void LateUpdate()
    {
        var rt = (RectTransform)transform;
        Vector2 p = rt.anchoredPosition;
        Vector2 snapped = new Vector2(Mathf.Round(p.x), Mathf.Round(p.y));
        if (snapped != p) rt.anchoredPosition = snapped;
    }
}
