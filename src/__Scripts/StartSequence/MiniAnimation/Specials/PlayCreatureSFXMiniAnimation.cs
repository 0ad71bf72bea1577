/*
 * Triggers a voice sound on each selected creature, passing true, then yields a single frame
 * before finishing.
 */
using System.Collections;
using Cat;

using UnityEngine;

public class PlayCreatureSFXMiniAnimation : AbstractMiniAnimation
{
    protected override IEnumerator AnimateAllCO(System.Collections.Generic.List<Creature> creatures, System.Collections.Generic.List<GameWorldElement> targets, SSGAData data)
    {
        foreach (var c in creatures)
        {
            c.TriggerVoiceSFX(true);
        }
        yield return null;
    }
}
