using UnityEngine;

// A details box that sits beside the element it tells about (hoverTransform): to its right, or to its left
// when the screen has no room, and kept inside the screen. It follows the element while enabled.
public class Hoverer : MonoBehaviour
{
    public Transform hoverTransform;
    public Vector2 offset = new Vector2(8, 0);

    private RectTransform rectTr;

    void LateUpdate()
    {
        if (hoverTransform != null) CheckLimits();
    }

    public void CheckLimits()
    {
        if (hoverTransform == null) return;
        if (rectTr == null) rectTr = GetComponent<RectTransform>();

        UIUtils.SetupCameras();
        Vector3 p = UIUtils.ScreenToUIPoint(RectTransformUtility.WorldToScreenPoint(UIUtils.uiCamera, hoverTransform.position));
        float hoveredWidth = hoverTransform is RectTransform hoveredRect ? hoveredRect.rect.width : 0f;
        p.x += hoveredWidth / 2f + offset.x;
        p.y += offset.y;

        Rect r = rectTr.rect;
        rectTr.anchoredPosition = Game.I.interfaceRepositioner.CheckLimitsUI(p, r.width, r.height, true, false);
    }
}
