/*
 * Animates a dwelling's growth action. The creatures walk into the building, a growth effect
 * spawns on it while it bounces, and then they come back out. Once every creature has stopped
 * moving, they face the building and ActionLogic is triggered.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DwellingGrowth_SpecialCreatureAction : Building_SpecialCreatureAction
{
    private const float insideWait = 0.5f;

    private const float sexDuration = 3f;

    private const float postSexDuration = 0.5f;

    public override IEnumerator PerformCO(List<Creature> creatures)
    {
        foreach (Creature creature in creatures)
        {
            creature.Do_GoInsideBuilding(Building);
        }
        // With fast turn animations on, the waits of 0.5 s inside, 3 s during the effect and 0.5 s
        // after are skipped. The effect is still spawned and cleaned up.
        if (!TConfig.I.FastPassTurn_Animations)
        {
            yield return new WaitForSeconds(0.5f);
        }
        SpecialFX fx = Game.I.specialFXHandler.SpawnFX(Game.I.specialFXHandler.buildingGrowthActionFX.GetComponent<SpecialFX>());
        Building.PlaceHere(fx.gameObject);
        Building.Jumps(3f, 2f, 1f, 1f);
        if (!TConfig.I.FastPassTurn_Animations)
        {
            yield return new WaitForSeconds(3f);
        }
        if (!TConfig.I.FastPassTurn_Animations)
        {
            yield return new WaitForSeconds(0.5f);
        }
        fx.CleanDestroy(false);
        for (int i = 0; i < creatures.Count; i++)
        {
            creatures[i].Do_GoOutside(Building, i);
        }
        // Checks once per frame until no creature is moving, so ActionLogic fires only after all
        // of them have settled outside.
        while (creatures.Any((Creature x) => x.IsOnTheMove()))
        {
            yield return null;
        }
        foreach (Creature creature2 in creatures)
        {
            creature2.LookTowards(Building.transform.position);
        }
        ActionLogic.Trigger();
    }
}
