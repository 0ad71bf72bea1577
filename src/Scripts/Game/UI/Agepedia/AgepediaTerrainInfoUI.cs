/*
 * Fills the Agepedia terrain panel with two text rows, walkable or unwalkable and addition or base
 * terrain, each picked from one flag.
 */
using UnityEngine;

public class AgepediaTerrainInfoUI : AgepediaCustomInfoUI
{
    public InfoContainerUI generalUI;
    public void SetDefinition(TerrainDefinition terrainDef)
    {
        // General
        generalUI.SetTitle("general", "info_terrain_general", true);
        generalUI.AddTextItem(terrainDef.walkable ? "info_terrain_walkable" : "info_terrain_unwalkable");
        generalUI.AddTextItem(terrainDef.addition ? "info_terrain_addition" : "info_terrain_base");
    }
}
