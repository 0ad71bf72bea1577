using System.Collections;
using System.Collections.Generic;

/// <summary>
///     Zooms the camera to the middle location of an area-around terrain event.
/// </summary>
public class ZoomMidLocMiniAnimation : AbstractMiniAnimation
{
    /// <summary>
    ///     Whether or not to perform zoom animation.
    /// </summary>
    public bool waitForZoom = true;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        var pos = GetComponentInParent<AroundBuildingTerrainEventSelector>().midPosition;

        if (waitForZoom)
            yield return StartCoroutine(CameraZoomer.I.ZoomToCO(pos));
        else
        {
            CameraZoomer.I.ZoomTo(pos);
            yield return null;
        }
    }
}
