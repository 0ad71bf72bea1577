/*
 * Moves every creature by the same fixed offset from its own current position, and can wait until
 * all have stopped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MoveToDeltaPosMiniAnimation : AbstractMiniAnimation
{
    public bool waitForEnd = true;

    [UnityEngine.Serialization.FormerlySerializedAs("deltaPos")]
    public Vector3 deltaPixelPos;


    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        foreach (Creature c in creatures)
        {
            c.ClearPauseLogic();
        }

        for (int iC = 0; iC < creatures.Count; iC++)
        {
            // The offset is in pixels and 0.015625 is 1/64, so 64 pixels make one world unit and
            // (128, 0, 0) moves two units right.
            Vector3 newTarget = creatures[iC].transform.position + deltaPixelPos*0.015625f;
            creatures[iC].Do_TravelToPoint(newTarget,false);
        }

        if (waitForEnd)
        {
            yield return CreaturesHandler.AnyCreatureIsStillMovingCO(creatures);
        }
    }
}
