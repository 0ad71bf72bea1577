/*
 * Sends each creature in turn toward one random dead worker whose death type is Death, then back
 * out of the graveyard 0.2 s later. If no such worker exists, the action does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Graveyard_SpecialCreatureAction : Building_SpecialCreatureAction
{
    public override IEnumerator PerformCO(List<Creature> creatures)
    {
        List<Pipo> deadWorkers = Game.I.pipsHandler.GetRandomDeadWorkers(1, DeathType.Death);
        if (deadWorkers.Count == 0)
        {
            yield break;
        }
        foreach (Creature creature in creatures)
        {
            creature.Do_TravelTowardsTransform(deadWorkers[0].transform);
            yield return new WaitForSeconds(0.2f);
            creature.Do_GoOutside(Building, 0);
        }
    }
}
