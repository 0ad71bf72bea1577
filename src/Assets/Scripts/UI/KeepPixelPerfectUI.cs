/*
 * Each LateUpdate snaps this transform's local position to the view grid's aligned origin.
 */
using UnityEngine;

public class KeepPixelPerfectUI : AbstractVisualKeeper
{
    void LateUpdate()
    {
        transform.localPosition = ViewGrid.Align(Vector3.zero, PixelTransform.HALF_PIXEL_ON_SNAP);
    }
}
