/*
 * Instantly builds a building on each target terrain and adds the definition's action value to the
 * shared EventEffect.TotActionValue. When fromSupportedOnes is set, the building is picked from
 * the selector filters' currentSupportedBuildings, with fallbackBDef used when that list is empty.
 * The pick overwrites buildingDefinition, so the builds and later reads of that field use it.
 */
using System.Collections;
using System.Collections.Generic;
 
 
public class BonusBuildingTerrainEffect : TerrainEventEffect
{
    public BuildingDefinition buildingDefinition;
    public bool fromSupportedOnes;
    public BuildingDefinition fallbackBDef;

    public override string[] TooltipParams
    {
        get
        {
            if (this.fromSupportedOnes)
            {
                TerrainEventSelector terrainEventSelector = this.GetComponent<TerrainEventSelector>();
                // Looks on this object first, then on parents, including inactive ones because
                // true is passed.
                if (terrainEventSelector == null)
                    terrainEventSelector = this.GetComponentInParent<TerrainEventSelector>(true);
                return new string[1]{ terrainEventSelector.terrainSelectionFilters.GetPrettyName(false) };
            }
            return new string[1]{ this.buildingDefinition.GetPrettyName(false) };
        }
    }

    public override EffectType EffectType => EffectType.TerrainBonusBuilding;

    public override IEnumerator Perform(List<MapTerrain> targets)
    {
        if (this.fromSupportedOnes)
        {
            TerrainSelectionFilters terrainSelectionFilters = this.GetComponentInParent<TerrainEventSelector>().terrainSelectionFilters;
            buildingDefinition = terrainSelectionFilters.currentSupportedBuildings.ChooseOne(true);
            // The emptiness check runs after ChooseOne; when the list is empty, fallbackBDef
            // replaces whatever was chosen.
            if (terrainSelectionFilters.currentSupportedBuildings.IsEmpty())
                buildingDefinition = this.fallbackBDef;
        }
        for (int index = 0; index < targets.Count; ++index)
        {
            MapTerrain targetTerrain = targets[index];
            Building building = Game.I.buildingsHandler.InstantBuildBuilding(targetTerrain, this.buildingDefinition, 1, true, false, true, false, this.buildingDefinition.CanAutoBuildPavement, false);
            // Action value is added for every target, even when InstantBuildBuilding returns null.
            EventEffect.TotActionValue += this.buildingDefinition.ActionValue;
            if (building != null)
            {
                building.TemporaryStateIcon = SpritesHandler.Instance.GetGeneralIcon("new");
                building.feedback.CheckShowWarningSigns(false, false, true);
            }
        }

        yield break;
    }
}
