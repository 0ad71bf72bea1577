/*
 * Makes each creature jump in list order with the configured height, spans, spin count and
 * duration. Each jump ends before the next begins.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class JumpMiniAnimation : AbstractMiniAnimation
{
    public int verticalHeight = 60;
    public int horizontalSpan = 20;
    public int verticalSpan = 0;
    public int nSpins = 0;
    public float duration = 0.5f;
    public bool toSharedTarget;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {


        for (int iC = 0; iC < creatures.Count; iC++)
        {
            bool anim = true;

            if (toSharedTarget)
            {
                // With toSharedTarget, both spans are overwritten with the pixel offset from this
                // creature to the shared target and the anim flag becomes false. These writes stay
                // in the serialized fields after the loop.
                horizontalSpan = ViewGrid.WorldToPixel(data.sharedTargetGO.transform.position.x - creatures[iC].transform.position.x);
                verticalSpan = ViewGrid.WorldToPixel(data.sharedTargetGO.transform.position.y - creatures[iC].transform.position.y);
                anim = false; 
            }

            yield return StartCoroutine(creatures[iC].PerformJumpAnimationCO(verticalHeight, horizontalSpan, verticalSpan, duration, nSpins, anim));
        }
    }
}
