/*
 * An event selector that picks map terrains, narrowed by terrain filters, and reports the terrain
 * definition type.
 */
using System.Collections.Generic;

public abstract class TerrainEventSelector : EventSelector<MapTerrain>
{
    public TerrainSelectionFilters terrainSelectionFilters = new TerrainSelectionFilters();

    public override GameDefinitionType DefinitionType => GameDefinitionType.TerrainDefinition;
}
