/*
 * Scores a building by whether any neighbour cell of its build terrain, gathered by the grid for
 * the trait's conditionGridType, has the desired terrain (as main or additional definition) or
 * holds a non-task building matching connectTo. The hard version keeps the output only when
 * matched and gives zero otherwise. The soft version keeps the output either way and adds the
 * parameter when matched.
 */
using System.Collections.Generic;

// Needs (soft: is better with) a pavement connecting it to buildings of the filters
public class ConnectedWithPavement_BuildingTrait : BuildingTrait
{
    public BuildingSelectionFilters connectTo;
    public TerrainDefinition desiredTerrainDef;
    public bool IsSoft;
    public int SoftValue;

    public override bool isMasked => true;
    public override int Value => IsSoft ? SoftValue : 0;
    public override bool ChangesOutputValues => true;
    public override bool RequiredForAnyOutputAtAll_CheckBuildable => !IsSoft;
    public override int MaxOutputBonusForFeedback => Value;
    public override string EffectName => IsSoft ? "softconnecting" : "connecting";
    protected override string TargetName(int[] pars) => connectTo.GetPrettyName();

    protected override bool MatchesCondition(MapTerrain terrain)
    {
        // A null terrain never matches, and a matching terrain definition is enough without any
        // building.
        return terrain != null && (terrain.Definition == desiredTerrainDef || terrain.additionalDefinitions.Contains(desiredTerrainDef)
            || terrain.HasNonTaskBuilding() && connectTo.MatchesFilter(terrain.ActualBuilding, true, true));
    }

    public override float GetOutputResourcesValue(ResourceType resType, float value, BuildingDefinition buildingDefinition, MapTerrain buildTerrain, out bool matched, int parameter, int[] parameters)
    {
        matched = false;
        List<Cell> cells = Game.I.grid.GetNeighboursForTraits(buildTerrain.cell, conditionGridType);
        // The loop stops at the first matching neighbour.
        for (int i = 0; i < cells.Count && !matched; i++)
        {
            matched = MatchesCondition(Game.I.mapController.GetTerrain(cells[i]));
        }
        // Example: soft with value 3 and parameter 2 gives 5 when matched and 3 otherwise; hard
        // gives 3 or 0.
        if (IsSoft) return matched ? value + parameter : value;
        return matched ? value : 0;
    }
}
