/*
 * GetInitialConditionTargets gathers pips living on the terrains that a child TerrainEventSelector
 * picks with a full Select, keeping only terrains with a dwelling. Without the child it logs an
 * error and returns none. SelectInternal narrows the base class's possible targets and logs the
 * count.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelectTerrainPipoEventSelector : PipoEventSelector
{
    public TerrainEventSelector TerrainEventSelector
    {
        get { return GetComponentInChildren<TerrainEventSelector>(); }
    }
    protected override List<Pipo> GetInitialConditionTargets()
    {
        if (TerrainEventSelector == null)
        {
            Debug.LogError($"event {name} has no TerrainEventSelector");
            return new List<Pipo>();
        }
        
        return EventSelectorHelper.GetPipsLivingInTerrains(TerrainEventSelector.Select(false));
    }

    protected override List<Pipo> SelectInternal(bool checkOnly)
    {
        List<Pipo> pipoList = GetPossibleTargets();
        pipoList = EventSelectorHelper.SelectNumberGeneric(pipoList, this);
        Debug.Log($"Pips selected: {pipoList.Count}");
        return pipoList;
    }
}
