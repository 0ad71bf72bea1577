/*
 * Runs the action field through Trigger. Unity does not serialize delegates, so code has to assign
 * it.
 */
using System.Collections;
using System.Collections.Generic;

public class ExecActionMiniAnimation : AbstractMiniAnimation
{
    public System.Action action;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        action.Trigger();
        yield return null;
    }
}
