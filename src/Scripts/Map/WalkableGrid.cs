using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The waypoints creatures walk between: one at each corner of the grid's cells, so paths and roads run along the
/// cells' edges. An edge can be walked when a terrain on either side of it is walkable (outer terrains count for the
/// map's border). Paths are found with A* over the walkable edges. Positions are village positions.
/// </summary>
public class WalkableGrid : MonoBehaviour
{
    private static readonly Direction[] AllDirections = { Direction.N, Direction.E, Direction.S, Direction.W };

    private Grid grid;
    private MapController mapController;
    private Waypoint[,] waypoints;
    private List<Waypoint> waypointsList = new List<Waypoint>();
    // walkability of the cells around the grid, indices shifted by one so that the outer ring fits
    private bool[,] cellWalkable;
    private bool[,] cellWalkableOrHarsh;
    private readonly AstarOnWaypoints astar = new AstarOnWaypoints();

    private int SizeX => waypoints.GetLength(0);
    private int SizeY => waypoints.GetLength(1);

    public void Initialise(Grid _grid, MapController _mapController)
    {
        grid = _grid;
        mapController = _mapController;
        Create();
    }

    /// <summary> Makes the waypoints for the grid's current size, all walkable until the next refresh. </summary>
    public void Create()
    {
        int sx = grid.gridSizeX + 1, sy = grid.gridSizeY + 1;
        waypoints = new Waypoint[sx, sy];
        waypointsList = new List<Waypoint>(sx * sy);
        for (int j = 0; j < sy; j++)
        {
            for (int i = 0; i < sx; i++)
            {
                var wp = new Waypoint(i, j, new Vector3(grid.leftX + i * Grid.CELL_WIDTH, grid.bottomY + j * Grid.CELL_HEIGHT, Config.PIPO_DEPTH));
                waypoints[i, j] = wp;
                waypointsList.Add(wp);
            }
        }
        cellWalkable = new bool[sx + 1, sy + 1];
        cellWalkableOrHarsh = new bool[sx + 1, sy + 1];
        for (int i = 0; i <= sx; i++)
            for (int j = 0; j <= sy; j++)
                cellWalkable[i, j] = cellWalkableOrHarsh[i, j] = true;
    }

    /// <summary> Reads the terrains' walkability again (after the map or its buildings changed). </summary>
    public void RefreshWalkableGrid()
    {
        if (waypoints == null || SizeX != grid.gridSizeX + 1 || SizeY != grid.gridSizeY + 1)
        {
            Create();
        }
        for (int i = -1; i <= grid.gridSizeX; i++)
        {
            for (int j = -1; j <= grid.gridSizeY; j++)
            {
                cellWalkable[i + 1, j + 1] = mapController.TerrainIsWalkableAt(i, j);
                cellWalkableOrHarsh[i + 1, j + 1] = mapController.TerrainIsWalkableOrHarshAt(i, j);
            }
        }
        foreach (var wp in waypointsList)
        {
            wp.SetWalkable(AllDirections.Any(d => CanWalkFromTo(d, wp, GetNeighbour(wp, d))));
        }
    }

    private bool CellWalkable(int i, int j, bool allowHarsh)
    {
        return (allowHarsh ? cellWalkableOrHarsh : cellWalkable)[i + 1, j + 1];
    }

    /// <summary> Whether the edge from a waypoint to its neighbour in a direction can be walked. </summary>
    private bool EdgeWalkable(Waypoint from, Direction dir, bool allowHarsh)
    {
        int i = from.i, j = from.j;
        switch (dir)
        {
            case Direction.E: return CellWalkable(i, j - 1, allowHarsh) || CellWalkable(i, j, allowHarsh);
            case Direction.W: return CellWalkable(i - 1, j - 1, allowHarsh) || CellWalkable(i - 1, j, allowHarsh);
            case Direction.N: return CellWalkable(i - 1, j, allowHarsh) || CellWalkable(i, j, allowHarsh);
            case Direction.S: return CellWalkable(i - 1, j - 1, allowHarsh) || CellWalkable(i, j - 1, allowHarsh);
            default: return false;
        }
    }

    public Waypoint GetNeighbour(Waypoint wp, Direction dir)
    {
        if (wp == null || dir == Direction.NONE) return null;
        Vector2 v = Grid.DirectionToVector2(dir);
        int i = wp.i + (int)v.x, j = wp.j + (int)v.y;
        return i >= 0 && j >= 0 && i < SizeX && j < SizeY ? waypoints[i, j] : null;
    }

    public bool CanWalkFromTo(Direction dir, Waypoint from, Waypoint to)
    {
        return from != null && to != null && GetNeighbour(from, dir) == to && EdgeWalkable(from, dir, false);
    }

    /// <summary> The directions in which a walkable edge leaves the waypoint (harsh terrains count when allowHarsh). </summary>
    public Direction[] GetWalkableDirections(Waypoint wp, bool allowHarsh = false)
    {
        return AllDirections.Where(d => GetNeighbour(wp, d) != null && EdgeWalkable(wp, d, allowHarsh)).ToArray();
    }

    /// <summary> The directions in which the waypoint has a neighbour, walkable or not. </summary>
    public Direction[] GetAllDirectionsFrom(Waypoint wp)
    {
        return AllDirections.Where(d => GetNeighbour(wp, d) != null).ToArray();
    }

    /// <summary> Fills path with the waypoints from one to the other along walkable edges; empty if there is no way. </summary>
    public void FindPathTo(Waypoint from, Waypoint to, ref List<Waypoint> path)
    {
        if (path == null) path = new List<Waypoint>();
        astar.FindPath(from, to, wp => AllDirections.Select(d => GetNeighbour(wp, d)).Where(n => n != null && EdgeWalkable(wp, DirectionTo(wp, n), false)), path);
    }

    private static Direction DirectionTo(Waypoint from, Waypoint to)
    {
        if (to.i > from.i) return Direction.E;
        if (to.i < from.i) return Direction.W;
        return to.j > from.j ? Direction.N : Direction.S;
    }

    private Waypoint Closest(Vector3 pos, System.Func<Waypoint, bool> filter)
    {
        Waypoint best = null;
        float bestDist = float.MaxValue;
        foreach (var wp in waypointsList)
        {
            if (!filter(wp)) continue;
            float d = MathController.DistanceSquared2D(pos, wp.pos);
            if (d < bestDist)
            {
                bestDist = d;
                best = wp;
            }
        }
        return best;
    }

    private bool Passes(Waypoint wp, bool unobstructedVision, bool walkableOnly)
    {
        return (!walkableOnly || wp.IsWalkable) && (!unobstructedVision || CanSeePos(wp.pos));
    }

    /// <summary> The waypoint nearest to pos; only one not hidden by a building if unobstructedVision, only a walkable one if walkableOnly. </summary>
    public Waypoint GetClosestWaypoint(Vector3 pos, bool unobstructedVision = false, bool walkableOnly = false)
    {
        return Closest(pos, wp => Passes(wp, unobstructedVision, walkableOnly)) ?? Closest(pos, wp => true);
    }

    /// <summary> The nearest waypoint at the right of pos (or straight above or below it). </summary>
    public Waypoint GetClosestRightWaypoint(Vector3 pos, bool walkableOnly = false)
    {
        return Closest(pos, wp => wp.pos.x >= pos.x && (!walkableOnly || wp.IsWalkable)) ?? GetClosestWaypoint(pos, false, walkableOnly);
    }

    /// <summary> The nearest waypoint on the side of pos where the target lies. </summary>
    public Waypoint GetClosestWaypointInXDirectionOfTarget(Vector3 pos, Vector3 target, bool walkableOnly = false)
    {
        bool toRight = target.x >= pos.x;
        return Closest(pos, wp => (toRight ? wp.pos.x >= pos.x : wp.pos.x <= pos.x) && (!walkableOnly || wp.IsWalkable)) ?? GetClosestWaypoint(pos, false, walkableOnly);
    }

    /// <summary> A random walkable waypoint: not hidden by a building if unobstructedVision, next to a terrain the roads reach if reachableOnly. </summary>
    public Waypoint GetRandomWalkableWaypoint(bool unobstructedVision = true, bool reachableOnly = true)
    {
        var candidates = waypointsList.Where(wp => Passes(wp, unobstructedVision, true) && (!reachableOnly || TouchesReachableTerrain(wp))).ToList();
        if (candidates.Count == 0) candidates = waypointsList.Where(wp => wp.IsWalkable).ToList();
        if (candidates.Count == 0) candidates = waypointsList;
        return candidates[CRandom.I.IntCosmetic(candidates.Count)];
    }

    private bool TouchesReachableTerrain(Waypoint wp)
    {
        for (int i = wp.i - 1; i <= wp.i; i++)
        {
            for (int j = wp.j - 1; j <= wp.j; j++)
            {
                if (grid.IsInBounds(i, j) && mapController.GetTerrain(i, j).CanBeReachedWithRoad()) return true;
            }
        }
        return false;
    }

    /// <summary> Whether the waypoint is a corner of the terrain at villagePos. </summary>
    public bool WaypointIsOnTerrainAt(Vector3 villagePos, Waypoint wp)
    {
        if (wp == null) return false;
        var ci = grid.PosToCellIndices(villagePos);
        return (wp.i == ci.i || wp.i == ci.i + 1) && (wp.j == ci.j || wp.j == ci.j + 1);
    }

    /// <summary> Where the roads pass at a waypoint. </summary>
    public Vector2 RoadPos(Waypoint wp)
    {
        return new Vector2(wp.pos.x, wp.pos.y);
    }

    /// <summary> Whether a creature can stand at the village position: inside the map, on a walkable terrain. </summary>
    public bool CanWalkAtPos(Vector3 villagePos)
    {
        if (!grid.IsInBounds(villagePos)) return false;
        var t = mapController.GetTerrain((Vector2)villagePos);
        return t != null && t.IsWalkable();
    }

    /// <summary> Whether a creature at the village position is in sight: no building that can't be walked through stands there. </summary>
    public bool CanSeePos(Vector3 villagePos)
    {
        var t = mapController.GetTerrain((Vector2)villagePos);
        return t == null || !t.HasBuilding() || t.Building.Walkable;
    }
}
