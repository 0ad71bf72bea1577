/*
 * Specialises the generic A* search for waypoints, using Manhattan distance over grid indices as
 * the step cost.
 */
using UnityEngine;

public class AstarOnWaypoints : Astar<Waypoint>
{
    protected override float DistanceBetween(Waypoint start, Waypoint end)
    {
        // For example, (1,2) to (4,0) costs 3 + 2 = 5.
        return Mathf.Abs(start.i - end.i) + Mathf.Abs(start.j - end.j);
    }
}
