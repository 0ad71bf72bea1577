/*
 * Ends the appearance effects of the event that owns this mini animation, found by searching up
 * the hierarchy, then waits one frame before finishing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Interrupt an ongoing particle FX.
/// </summary>
public class StopFXMiniAnimation : AbstractMiniAnimation
{
    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        // The EventLogic is looked up through the parents, so this component must sit beneath one.
        var eventLogic = GetComponentInParent<EventLogic>();
        eventLogic.RemoveAppearanceFX();
        yield return null;
    }
}
