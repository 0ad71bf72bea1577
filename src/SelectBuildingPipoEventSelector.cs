/*
 * GetInitialConditionTargets gathers pips housed in the dwellings that a child
 * BuildingEventSelector picks with a full Select, or logs an error and returns none.
 * SelectInternal narrows the base class's possible targets.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelectBuildingPipoEventSelector : PipoEventSelector
{
    public BuildingEventSelector BuildingEventSelector
    {
        get { return GetComponentInChildren<BuildingEventSelector>(); }
    }
    protected override List<Pipo> GetInitialConditionTargets()
    {
        if (BuildingEventSelector == null)
        {
            Debug.LogError($"event {name} has no BuildingEventSelector");
            return new List<Pipo>();
        }
        
        return EventSelectorHelper.GetPipsLivingInBuildings(BuildingEventSelector.Select(false));
    }

    protected override List<Pipo> SelectInternal(bool checkOnly)
    {
        return EventSelectorHelper.SelectNumberGeneric(GetPossibleTargets(), this);
    }
}
