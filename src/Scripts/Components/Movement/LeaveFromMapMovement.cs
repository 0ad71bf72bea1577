/*
 * Walks the context's creature to a random hidden point on the left side of the grid, then makes
 * it disappear.
 */
using System.Collections;
using UnityEngine;

public class LeaveFromMapMovement : TravelToPointMovement
{
    protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
    {
        Vector3 pos = Game.I.grid.GetRandomHiddenPoint(SpawnPosition.LEFT);

        yield return In_TravelToWorldPointCO(_context, pos, false, 0f, MovementBehaviour.TargetPosFunc.Position);
        _context.creature.Disappear(false);
    }
}
