/*
 * Sends every creature straight toward the position of targets[targetIndex] within the given
 * tolerance, and can wait until none is still moving. An index past the end of targets ends the
 * animation with no movement.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MoveDirectToTargetCreatureMiniAnimation : AbstractMiniAnimation
{
    public int targetIndex;
    public bool waitForEnd = true;

    public float tolerance = 0;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        // We never know what happened or didn't happen :O
        if (targetIndex >= targets.Count)
        {
            yield break;
        }

        foreach (Creature c in creatures)
        {
            c.ClearPauseLogic();
        }

        // 1. Present new target 
        GameWorldElement target = targets[targetIndex];
        for (int iC = 0; iC < creatures.Count; iC++)
        {
            // The position is read once, when the command is given, so a target that moves later
            // is not followed.
            Vector3 newTarget = target.transform.position;
            creatures[iC].Do_TravelToPoint(newTarget,false, 0,tolerance);
        }

        if (waitForEnd)
        {
            yield return CreaturesHandler.AnyCreatureIsStillMovingCO(creatures);
        }
    }
}
