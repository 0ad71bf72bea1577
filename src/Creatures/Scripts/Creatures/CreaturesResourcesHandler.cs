/*
 * Overwrites each tracked creature type's resource count with its number of usable creatures.
 */
using UnityEngine;
using System.Linq;

public class CreaturesResourcesHandler : MonoBehaviour {

    public void UpdateResourceValues()
    {
        CreaturesHandler creatures = Game.I.creaturesHandler;
        var allDefs = creatures.GetAllDefinitions();
        foreach (CreatureDefinition def in allDefs)
        {
            if (!def.MatchesExpansions)
            {
                continue;
            }
            // Only animals and defs with the machine trait are counted; children and wild defs are
            // skipped next.
            if (!def.isAnimal && !def.HasTrait(creatures.machineTrait))
            {
                continue;
            }
            if (def.isChild || def.isWild)
            {
                continue;
            }
            
            var creaturesOfDef = creatures.GetCreaturesOfDefinition(def);
            var animalRes = def.resourceDef;
            // Definitions without a resource definition are skipped.
            if (animalRes)
            {
                int cnt = creaturesOfDef.Count(x => x.Usable);
                // ForceTo replaces the stock outright, so the count always matches usable
                // creatures, not past additions.
                Game.I.resourcesHandler.ForceTo( animalRes, cnt );
            }
        }
    }
}
