using UnityEngine;

/// <summary>
/// A tile that can be selected and looked at as terrain: a MapTerrain inside the map, or a MapOuterTerrain around it.
/// </summary>
public interface ITerrainSelectable
{
    TerrainDefinition Definition { get; }
    ParameterizedTrait[] StaticParTraits { get; }
    bool IsFree { get; }
    bool IsHarsh();
    bool IsWalkable();
    bool HasDefinition(TerrainDefinition td);
    bool HasTrait(TerrainTrait tr);
    void SetGoodness(TerrainSelectionState state);
    void AddBuildingTrait(ParameterizedTrait t);
    Vector3 GetClosestEdgeMidPoint(Vector3 targetPos);
}
