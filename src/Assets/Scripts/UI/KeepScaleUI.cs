/*
 * Each LateUpdate, once the game is ready, sets a uniform local scale from the camera zoomer. The
 * static CLAMP_TO_VISIBLE flag picks the clamped or the unclamped zoom scale, and in test scenes
 * the component disables itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeepScaleUI : AbstractVisualKeeper
{
    public static bool CLAMP_TO_VISIBLE = false;
    Ref<Transform> transformRef;
    void LateUpdate()
    {
        if (!Game.Ready)
        {
            return;
        }
        if (Game.I.TEST_SCENE)
        {
            enabled = false;
            return;
        }
        // The transform is cached on the first ready frame.
        if (transformRef.isNull)
        {
            transformRef.Set(transform);
        }
        if (CLAMP_TO_VISIBLE)
        {
            transformRef.r.localScale = Vector3.one * Game.I.cameraZoomer.ZoomScale_ClampedToVisible;
        }
        else
        {
            transformRef.r.localScale = Vector3.one * Game.I.cameraZoomer.ZoomScaleUnclamped;
        }
    }


}
