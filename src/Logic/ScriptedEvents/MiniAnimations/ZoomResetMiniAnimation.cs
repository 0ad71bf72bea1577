using System.Collections;
using System.Collections.Generic;

/// <summary>
///     Resets the zoom.
/// </summary>
public class ZoomResetMiniAnimation : AbstractMiniAnimation
{
    /// <summary>
    ///     Whether or not to perform animation.
    /// </summary>
    public bool waitForZoom = true;


    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        if (waitForZoom)
            yield return CameraZoomer.I.ResetZoomCO();
        else
        {
            CameraZoomer.I.ResetZoom(false);
            yield return null;
        }
    }
}
