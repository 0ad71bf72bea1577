/*
 * Keeps a UI element under the mouse pointer each frame, shifted by screenOffset and clamped to
 * the screen limits using the element's own width and height. Awake disables the component, so
 * Update does nothing until SetFollowingMouse turns it on.
 */
using UnityEngine;

public class FollowMouseUI : MonoBehaviour {
    RectTransform rectTr;

    [HideInInspector] public Vector3 screenOffset;
    public bool reflectIfNoSpaceX;
    public bool verbose;

    private void Awake() {
        rectTr = GetComponent<RectTransform>();
        StopFollowingMouse();
    }

    public void SetFollowingMouse() {
        enabled = true;
    }
    public void StopFollowingMouse() {
        enabled = false;
    }

    public void Update() {
        if (rectTr == null) {
            return;
        }
        Vector3 uiPoint = UIUtils.ScreenToUIPoint(Input.mousePosition) + screenOffset;

        uiPoint = Game.I.interfaceRepositioner.CheckLimitsUI(uiPoint, rectTr.rect.width, rectTr.rect.height, reflectIfNoSpaceX, false, verbose: verbose);

        rectTr.anchoredPosition = uiPoint;
    }
}
