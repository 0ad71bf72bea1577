/*
 * Gives every creature the same movement command, chosen by action, one coroutine at a time in
 * list order. The shared cases read data.sharedTargetGO, which must carry a Building component.
 * The building cases use data.selectedBuildings[targetIndex], so every creature gets the same
 * building.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MoveActionMiniAnimation : AbstractMiniAnimation
{
    public CreatureMoveAction action;
    public int targetIndex;
    public bool forceIt;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        for (int i = 0; i < creatures.Count; i++)
        {
            yield return StartCoroutine(DoActionCO(creatures[i], action, i, data));
        }
    }
    
    private IEnumerator DoActionCO(Creature creature, CreatureMoveAction moveAction, int index, SSGAData data)
    {
        // Waits one frame before giving the command, so each creature's order lands on its own
        // frame.
        yield return null;
        switch (moveAction)
        {
            case CreatureMoveAction.IDLE:
                creature.Do_Idle();
                break;
            case CreatureMoveAction.TRAVEL_HOME:
                creature.Do_TravelBackHome();
                break;
            case CreatureMoveAction.WANDER:
                creature.Do_Wander();
                break;
            case CreatureMoveAction.WANDER_NO_PAUSE:
                creature.Do_Wander_NoPause();
                break;
            case CreatureMoveAction.WANDER_SCARED:
                creature.Do_WanderScared();
                break;
            case CreatureMoveAction.WANDER_HOME:
                creature.Do_WanderAroundHome();
                break;
            case CreatureMoveAction.GO_INSIDE_SHARED:
                // A missing shared target is logged and this creature gets no command, but the
                // loop still moves on to the next creature.
                if (data.sharedTargetGO == null)
                {
                    Debug.LogError("No shared target found! Do not go!");
                }
                else
                {
                    Building building = data.sharedTargetGO.GetComponent<Building>();
                    // Unless forceIt is set, a building that is not Enterable is skipped without
                    // any log.
                    if (building.Enterable || forceIt)
                    {
                        creature.Do_GoInsideBuilding(building);
                    }
                }
                break;
            case CreatureMoveAction.GO_INSIDE_BUILDING:
                creature.Do_GoInsideBuilding(data.selectedBuildings[targetIndex]);
                break;
            case CreatureMoveAction.GO_OUTSIDE_SHARED:
                if (data.sharedTargetGO == null)
                {
                    Debug.LogError("No shared target found! Do not go!");
                }
                else
                {
                    if (data.sharedTargetGO.GetComponent<Building>().Enterable ||forceIt)
                    {
                        // The creature's list position is passed with the building, so each
                        // creature gets its own index: with three creatures these are 0, 1 and 2.
                        creature.Do_GoOutside(data.sharedTargetGO.GetComponent<Building>(), index);
                    }
                }
                break;
            case CreatureMoveAction.GO_OUTSIDE_BUILDING:
                creature.Do_GoOutside(data.selectedBuildings[targetIndex], index);
                break;
        }
    }

}
