/*
 * Applies a task building's finished effect to a terrain tile. It switches on the definition's
 * effect type to do one of three things: set a new terrain definition, remove additional
 * definitions, or bring back the tile's previous definition. Afterwards it clears the building
 * from the tile when that building is a task.
 */
using UnityEngine;

public class BuildingTask {
    public static void ApplyTaskEffect(BuildingDefinition taskDef, Building b, MapTerrain t) {
        switch (taskDef.taskEffectType) {
            case TaskEffectType.ChangeTerrain:
                t.SetTerrainDefinition(taskDef.taskEffectTerrainDefinition);
                break; 
            case TaskEffectType.TransformTerrain:
                // The second definition is removed before the first is set, so the tile ends up
                // with only the new definition from this pair.
                t.RemoveAdditionalDef(taskDef.taskEffectTerrainDefinition2);
                t.SetTerrainDefinition(taskDef.taskEffectTerrainDefinition);
                break;
            case TaskEffectType.RestoreTerrain:
                // The previous definition ID comes from the tile's save data; if it resolves to
                // the base terrain, dirt is used instead.
                int defId = t.saveData.PrevDefID;
                TerrainDefinition terrainDef = Game.I.mapController.GetTerrainDefByID(defId);
                if (terrainDef.ID == GConfig.I.baseTerrainDef.ID) {
                    terrainDef = Game.I.mapController.DirtTerrainDef;
                }
                t.SetTerrainDefinition(terrainDef);
                break; 
            case TaskEffectType.RemoveTerrainAddition:
                t.RemoveAdditionalDef(taskDef.taskEffectTerrainDefinition);
                if (taskDef.taskEffectTerrainDefinition2 != null) {
                    t.RemoveAdditionalDef(taskDef.taskEffectTerrainDefinition2);
                }
                break;
            case TaskEffectType.CustomAction:
                t.RemoveAdditionalDef(taskDef.taskEffectTerrainDefinition);
                if (taskDef.taskEffectTerrainDefinition2 != null) {
                    t.RemoveAdditionalDef(taskDef.taskEffectTerrainDefinition2);
                }
                break;
        }

        // The building may be null, in which case only the terrain effect is applied.
        if (b != null && b.definition.IsTask()) {
            t.ClearBuilding(false, false);
        }
    }
}
