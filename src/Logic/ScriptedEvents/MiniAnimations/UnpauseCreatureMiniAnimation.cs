/*
 * Resumes every given creature's paused logic, then waits one frame before finishing.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
///     Unpause creature logic.
/// </summary>
public class UnpauseCreatureMiniAnimation : AbstractMiniAnimation
{
    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        for (var i = 0; i < creatures.Count; i++) creatures[i].UnpauseAllLogic();
        yield return null;
    }
}
