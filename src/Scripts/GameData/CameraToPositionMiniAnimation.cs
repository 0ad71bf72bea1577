/*
 * Moves the camera to one of three fixed world positions and waits two seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraToPositionMiniAnimation : AbstractMiniAnimation
{
    public enum CameraMiniAnimPosition
    {
        FOREST_LEFT,
        FOREST_RIGHT,
        SEA
    }

    public CameraMiniAnimPosition animPosition;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        var position = Vector3.zero;
        // FOREST_LEFT is (-6, 0, 0), FOREST_RIGHT is (6, 0, 0) and SEA is (0, -5, 0); any other
        // value keeps the origin.
        switch (animPosition)
        {
            case CameraMiniAnimPosition.FOREST_LEFT:
                position = Vector3.left * 6;
                break;
            case CameraMiniAnimPosition.FOREST_RIGHT:
                position = Vector3.right * 6;
                break;
            case CameraMiniAnimPosition.SEA:
                position = Vector3.down * 5;
                break;
        }
        CameraMover.Instance.GoTo(position);
        yield return new WaitForSeconds(2);
    }
}
