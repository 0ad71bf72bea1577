/*
 * On each main-button press, moves a marker to the pointer's world position, then parks it far to
 * the right unless pressed again within 0.25 s.
 */
using UnityEngine;

public class TouchVisualizer : MonoBehaviour
{
    public GameVisualElement touchEl;

    void Update()
    {
        if (StaticInput.ButtonMainDown)
        {
            var globalMousePos = Game.I.MainCamera.ScreenToWorldPoint(Input.mousePosition);
            touchEl.SetPos(globalMousePos);
            CancelInvoke("ResetTouchPos");
            Invoke("ResetTouchPos", .25f);
        }
    }

    void ResetTouchPos()
    {
        touchEl.SetPos(Vector3.right * 10000);
    }
}
