/*
 * GetInitialConditionTargets gathers creatures housed in the dwellings that a child
 * BuildingEventSelector picks with its own full Select, looked up on each access. SelectInternal
 * narrows the base class's possible targets with SelectNumberGeneric.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelectBuildingCreatureEventSelector : CreatureEventSelector
{
    public BuildingEventSelector BuildingEventSelector
    {
        get { return GetComponentInChildren<BuildingEventSelector>(); }
    }
    protected override List<Creature> GetInitialConditionTargets()
    {
        if (BuildingEventSelector == null)
        {
            Debug.LogError($"event {name} has no BuildingEventSelector");
            return new List<Creature>();
        }
        
        return EventSelectorHelper.GetCreaturesLivingInBuildings(BuildingEventSelector.Select(false));
    }

    protected override List<Creature> SelectInternal(bool checkOnly)
    {
        return EventSelectorHelper.SelectNumberGeneric(GetPossibleTargets(), this);
    }
}
