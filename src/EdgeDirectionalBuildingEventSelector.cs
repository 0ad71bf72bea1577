using System.Collections.Generic;

/// <summary>
/// Selects the buildings first met when coming from a side of the map: the outermost building of each row or column,
/// all of them with selectForEachGroup, else as many as the selection asks (the outermost ones first)
/// </summary>
public class EdgeDirectionalBuildingEventSelector : BuildingEventSelector
{
    public Direction fromDirection;
    public bool rndLateral; // from W or E, at random
    public bool rndVertical; // from S or N, at random
    public bool selectForEachGroup;

    public override List<Building> Select(bool checkOnly)
    {
        Direction dir = fromDirection;
        if (rndLateral) dir = CRandom.I.RollControlled(0.5f) ? Direction.W : Direction.E;
        else if (rndVertical) dir = CRandom.I.RollControlled(0.5f) ? Direction.S : Direction.N;

        List<Building> buildings = new List<Building>(GetPossibleTargets());
        Dictionary<int, Building> outermost = new Dictionary<int, Building>();
        foreach (Building b in buildings)
        {
            int lane = dir == Direction.N || dir == Direction.S ? b.Terrain.cell.i : b.Terrain.cell.j;
            if (!outermost.TryGetValue(lane, out Building current) || DepthFromEdge(b, dir) < DepthFromEdge(current, dir))
            {
                outermost[lane] = b;
            }
        }

        List<Building> front = new List<Building>(outermost.Values);
        return selectForEachGroup ? front : EventSelectorHelper.SelectNumberGeneric(buildings, this, front);
    }

    static int DepthFromEdge(Building b, Direction dir)
    {
        Cell c = b.Terrain.cell;
        switch (dir)
        {
            case Direction.N: return Game.I.grid.gridSizeY - 1 - c.j;
            case Direction.S: return c.j;
            case Direction.E: return Game.I.grid.gridSizeX - 1 - c.i;
            default: return c.i;
        }
    }
}
