/*
 * Sends every creature toward one transform: forcedTarget if it is set, otherwise entry
 * targetIndex of data.allCreatures or of targets. Creatures line up in front of a target that has
 * a Building component and follow any other target as a transform. The animation can then wait
 * until all have stopped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MoveToTargetMiniAnimation : AbstractMiniAnimation
{
    public int targetIndex;
    public bool waitForEnd = true;

    public Transform forcedTarget;

    public PipSpeedChoice forcedSpeed;
    public bool targetCreature = false;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        foreach (Creature c in creatures)
        {
            c.ClearPauseLogic();
        }

        // 1. Present new target 
        Transform target = null;
        if (forcedTarget != null)
        {
            target = forcedTarget;
        }
        else
        {
            target = targetCreature ? data.allCreatures[targetIndex].transform : targets[targetIndex].transform;
        }

        // 2. Creatures move there one by one
        if (target.GetComponent<Building>())
        {
            // Each creature's list index is passed as its slot in front of the building, with no
            // centring offset.
            for (int iC = 0; iC < creatures.Count; iC++)
            {
                creatures[iC].Do_TravelInFrontOfBuilding(target.GetComponent<Building>(), iC);
            }
        }
        else
        {
            for (int iC = 0; iC < creatures.Count; iC++)
            {
                // A negative forcedSpeed falls back to Walk.
                creatures[iC].Do_TravelTowardsTransform(target, forcedSpeed >= 0 ? forcedSpeed : PipSpeedChoice.Walk);
            }
        }

        if (waitForEnd)
        {
            yield return CreaturesHandler.AnyCreatureIsStillMovingCO(creatures);
        }
    }
}
