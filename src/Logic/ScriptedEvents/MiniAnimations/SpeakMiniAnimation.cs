using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A mini-animation that makes a creature speak with a certain bubble.
/// </summary>
public class SpeakMiniAnimation : AbstractMiniAnimation
{
    /// <summary>
    /// What bubble type to show.
    /// </summary>
    public SpeakBalloonType bubbleType;

    /// <summary>
    /// Chance value, from 0f to 1f.
    /// </summary>
    public float percent = 1f;

    //---------------------------------------------------------------------

    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        foreach (var creature in creatures)
        {
            if (percent >= 1f || CRandom.I.RollCosmetic(percent))
            {
                creature.StartSpeaking(bubbleType, null, !ssga.IsActualEvent);
            }
        }

        yield return null;
    }
}
