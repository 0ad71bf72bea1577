/*
 * Moves every filtered creature to one shared position chosen by appearChoice: a random grid
 * point, a random built pip dwelling, one of the targets, or a random inner terrain of a given
 * definition. All creatures land on the same spot. The dwelling case also records the dwelling in
 * the shared data.
 */
using Cat;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AppearAtPosMiniAnimation : AbstractMiniAnimation
{
    public enum AppearChoice
    {
        Map = 0,
        Dwelling = 1,
        Target = 2,
        Terrain = 3,
    }

    public AppearChoice appearChoice;
    public SpawnPosition spawnPosition;
    public SpawnLevel spawnLevel;
    public int targetIndex = 0;
    public TerrainDefinition terrainDef;
    public TerrainTrait terrainTrait;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        switch (appearChoice)
        {
            case AppearChoice.Map:
                // The grid point is offset by the game's world position before use.
                Vector3 worldPos = Game.I.grid.GetRandomGridPoint(spawnPosition, spawnLevel);

                worldPos += Game.I.WorldPos;

                foreach (var creature in creatures)
                {
                    creature.SetPos(worldPos);
                }
                break;
            case AppearChoice.Dwelling:
                var dwelling = Game.I.buildingsHandler.GetRandomPipDwelling(
                    builtOnly: true);

                // Stored so later steps with the same data can use the dwelling; this replaces any
                // earlier building list.
                data.selectedBuildings = new List<Building> { dwelling };

                foreach (var creature in creatures)
                {
                    creature.SetPos(dwelling.transform.position);
                }
                break;
            case AppearChoice.Target:
                // targetIndex indexes the already filtered targets.
                var gwe = targets[targetIndex];

                foreach (var creature in creatures)
                {
                    creature.SetPos(gwe.transform.position);
                }
                break;
            case AppearChoice.Terrain:
                // Terrains match by definition ID; when none match, an error is logged and the
                // creatures go to the origin.
                var terrains = Game.I.mapController.GetAllInnerTerrains()
                    .Where(x => x.Definition.ID == terrainDef.ID);

                Vector3 pos = Vector3.zero;
                if (terrains.Any())
                {
                    pos = RandomUtilities.ChooseOne(terrains).transform.position;
                }
                else
                {
                    Cat.Debug.LogError("No terrain found of type " + terrainDef.name);
                }
                foreach (var creature in creatures)
                {
                    creature.SetPos(pos);
                }
                break;
            default:
                break;
        }

        yield return null;
    }
}
