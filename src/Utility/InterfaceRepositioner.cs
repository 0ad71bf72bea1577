using UnityEngine;
using UnityEngine.UI;

// Keeps the interface fitted to the screen: scales the canvases (the HUD scale chosen by the camera resizer or
// the options), keeps UI rects inside the screen, and holds the canvas where hidden panels wait.
// UI points are the canvas's: centred on the screen, in canvas units (screen pixels over the UI scale).
public class InterfaceRepositioner : MonoBehaviour
{
    /// <summary>Where message panels are parked while hidden.</summary>
    public Transform hiddenCanvasTr;

    /// <summary>Whether UI elements following world positions divide them by the UI scale.</summary>
    public bool FollowPosFromUI_useResizeScale = true;

    private float canvasScale = 1f;

    public void ResizeCanvases(float scale)
    {
        canvasScale = scale;
        UIUtils.CURRENT_UI_SCALE = scale;
        ResetAllScalers();
    }

    /// <summary>Gives every pixel-sized canvas of the loaded scenes the current scale.</summary>
    public void ResetAllScalers()
    {
        foreach (var scaler in FindObjectsOfType<CanvasScaler>())
        {
            if (scaler.uiScaleMode == CanvasScaler.ScaleMode.ConstantPixelSize) scaler.scaleFactor = canvasScale;
        }
    }

    /// <summary>
    /// Moves a rect of the given size, placed at p by its lower left corner, back inside the screen (less the margin).
    /// A rect that has no room on its side is reflected to the other side of p when asked, else pushed in.
    /// </summary>
    public Vector3 CheckLimitsUI(Vector3 p, float width, float height, bool reflectIfNoSpaceX, bool reflectIfNoSpaceY, int margin = 0, bool verbose = false)
    {
        float halfW = Screen.width / 2f / canvasScale - margin;
        float halfH = Screen.height / 2f / canvasScale - margin;
        Vector3 start = p;

        if (p.x + width > halfW) p.x = reflectIfNoSpaceX && p.x - width >= -halfW ? p.x - width : halfW - width;
        if (p.x < -halfW) p.x = -halfW;
        if (p.y + height > halfH) p.y = reflectIfNoSpaceY && p.y - height >= -halfH ? p.y - height : halfH - height;
        if (p.y < -halfH) p.y = -halfH;

        if (verbose && p != start) Debug.Log($"UI limits: {start} -> {p} (size {width}x{height}, screen half {halfW}x{halfH})");
        return p;
    }
}
