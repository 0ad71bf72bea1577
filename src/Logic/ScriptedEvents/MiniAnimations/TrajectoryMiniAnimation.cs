using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Some targets may move along through different positions.
/// This mini-animation holds the positions of such a trajectory.
/// </summary>
public class TrajectoryMiniAnimation : AbstractMiniAnimation
{
    /// <summary>
    /// Trajectory to follow.
    /// </summary>
    public Vector3[] positions;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        yield return null;
    }
}
