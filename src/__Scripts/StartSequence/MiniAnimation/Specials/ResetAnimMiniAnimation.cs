/*
 * Resets each selected creature: it drops carried resources, switches to the idle animation and
 * stops any speech, all in the same frame.
 */
using System.Collections;
using Cat;

using UnityEngine;

public class ResetAnimMiniAnimation : AbstractMiniAnimation
{
    protected override IEnumerator AnimateAllCO(System.Collections.Generic.List<Creature> creatures, System.Collections.Generic.List<GameWorldElement> targets, SSGAData data)
    {
        foreach (var c in creatures)
        {
            c.ClearTransportedResources();
            c.SetAnimation(AnimChoice.Idle, false, 0, false, null, false);
            c.StopSpeaking();
        }

        yield break;
    }
}
