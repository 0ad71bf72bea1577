/*
 * Appends the sibling MovementBehaviour blueprint to each creature's course and starts it. It then
 * waits while the first creature is still mid-course and pauses the logic of every creature.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MovementCourseMiniAnimation : AbstractMiniAnimation
{
    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        MovementBehaviour mB = GetComponent<MovementBehaviour>();
        for (int iC = 0; iC < creatures.Count; iC++)
        {
            Creature c = creatures[iC];
            c.ClearPauseLogic();
            c.AddNewMovementFromBlueprintToExistingCourse(mB, mB.maxDuration);
            c.StartFreeCourse();
        }

        // Only the first creature is polled, so the others may still be moving when all of them
        // are paused.
        while (creatures[0].IsInMiddleOfCourse)
        {
            yield return null;
        }

        for (int iC = 0; iC < creatures.Count; iC++)
        {
            creatures[iC].PauseAllLogic();
        }
    }
}
