/// <summary>
/// Event logic targeting map terrains, adding nothing to the base.
/// </summary>
public class TerrainEventLogic : EventLogic<MapTerrain>
{
}
