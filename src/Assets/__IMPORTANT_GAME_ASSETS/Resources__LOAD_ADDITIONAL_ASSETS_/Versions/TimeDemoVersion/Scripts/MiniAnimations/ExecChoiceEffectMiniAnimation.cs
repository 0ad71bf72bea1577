/*
 * Counts as an execution step and finds the PoseChoiceEventEffect on a parent object, then waits
 * while it triggers its choice effects with EffectType.NONE.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExecChoiceEffectMiniAnimation : AbstractMiniAnimation
{
    public override bool IsExecution
    {
        get
        {
            return true;
        }
    }

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        PoseChoiceEventEffect posingChoiceEffects = GetComponentInParent<PoseChoiceEventEffect>();
        yield return posingChoiceEffects.TriggerChoiceEffects(EffectType.NONE);
    }
}
