/*
 * Moves the camera to the owner sequence's shared out structure and waits three seconds; ssga must
 * be set for this to work.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraToOutStructureMiniAnim : AbstractMiniAnimation
{
    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        CameraMover.Instance.GoTo(ssga.sharedOutStructure.transform.position);
        yield return new WaitForSeconds(3);
    }
}
