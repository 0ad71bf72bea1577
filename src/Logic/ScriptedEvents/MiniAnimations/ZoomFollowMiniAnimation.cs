using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Tells the camera to zoom on the target and then follow it around.
/// </summary>
public class ZoomFollowMiniAnimation : AbstractMiniAnimation
{
    /// <summary>
    /// Should wait for zoom animation to end?
    /// </summary>
    public bool waitForZoom = true;

    /// <summary>
    /// Whether the camera should follow the creatures selected
    /// or the event targets.
    /// </summary>
    public bool targetCreatures;

    bool sharedFastPerformedOnOne = false;

    //------------------------------------------------------------

    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        var target = targetCreatures ? (GameWorldElement) creatures[0] : targets[0];

        if (ssga != null && ssga.fastSharedAnimations)
            yield break;

        if (TConfig.I.SuperFastPassTurn_NoZoomOnEventTarget)
        {
            if (!sharedFastPerformedOnOne)
            {
                sharedFastPerformedOnOne = true;
            }
            else
            {
                yield break;
            }
        }

        if (waitForZoom)
            yield return CameraZoomer.I.ZoomFollowCO(target.TransformForFollow);
        else CameraZoomer.I.ZoomFollow(target.TransformForFollow);
    }
}
