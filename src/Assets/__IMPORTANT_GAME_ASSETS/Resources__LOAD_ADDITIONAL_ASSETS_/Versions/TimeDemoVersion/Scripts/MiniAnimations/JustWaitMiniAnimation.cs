using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JustWaitMiniAnimation : AbstractMiniAnimation
{
    public bool useGlobalPeriod = true;

    public float globalPeriodMultiplier = 1;
    public float period = 1;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        if (TConfig.I.SuperFastPassTurn_RemoveWaits)
            yield break;

        if (useGlobalPeriod)
        {
            period = FlowConfig.I.miniAnimationWaitTime * globalPeriodMultiplier;
        }

        if(Game.I.passTurnController.IsSkipping)
            period *= FlowConfig.I.skipEventPeriodMultiplier;

        yield return new WaitForSeconds(period);
    }
}
