/*
 * Sends the camera to its zero position through CameraMover, then waits two seconds before the
 * step ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraToGameMiniAnimation : AbstractMiniAnimation
{
    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        CameraMover.Instance.GoToZeroPos();
        yield return new WaitForSeconds(2);
    }
}
