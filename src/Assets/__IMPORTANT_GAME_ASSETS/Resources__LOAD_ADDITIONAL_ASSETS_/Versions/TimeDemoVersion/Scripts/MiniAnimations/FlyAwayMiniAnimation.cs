/*
 * Plays each creature's fly-away animation in list order, starting the next only after the
 * previous one has finished.
 */
using System.Collections;
using System.Collections.Generic;

public class FlyAwayMiniAnimation : AbstractMiniAnimation
{
    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        for (int iC = 0; iC < creatures.Count; iC++)
        {
            yield return StartCoroutine(creatures[iC].FlyAwayAnimationCO());
        }
    }
}
