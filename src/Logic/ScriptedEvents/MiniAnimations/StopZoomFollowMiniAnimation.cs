/*
 * Ends the camera's zoom-follow at once and finishes in the same frame.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
///     Immediately stops zoom follow.
/// </summary>
public class StopZoomFollowMiniAnimation : AbstractMiniAnimation
{
    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        CameraZoomer.I.StopZoomFollow();
        yield break;
    }
}
