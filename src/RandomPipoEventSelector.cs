/*
 * Selects existing pips. GetInitialConditionTargets offers every pip the handler holds, and
 * SelectInternal draws from the base class's GetPossibleTargets. When the event's prediction was
 * chained from an earlier one, the pips it targeted become priority1. filterOnlyFirst keeps the
 * first candidate at the head of the result.
 */
using System.Collections.Generic;
using System.Linq;
using Cat;
using UnityEngine;
using Random = UnityEngine.Random;

public class RandomPipoEventSelector : PipoEventSelector
{
    public override bool TestAddConstraints()
    {
        // Spawns minTargets pips and lets the pip filters add constraints to each one. The method
        // returns true in every case.
        List<Pipo> newList = new List<Pipo>();
        
        for (int i = 0; i < minTargets; i++)
        {
            newList.Add(Game.I.pipsHandler.SpawnNewPip(true));
        }

        for (int i = 0; i < newList.Count; i++)
        {
            var p = newList[i];
            pipSelectionFilters.TestAddConstraints(p);
        }
        
        return true;
    }

    protected override List<Pipo> GetInitialConditionTargets()
    {
        return Game.I.pipsHandler.GetAllPips();
    }

    protected override List<Pipo> SelectInternal(bool checkOnly)
    {
        List<Pipo> pipoList = GetPossibleTargets();

        EventLogic logic = GetComponent<EventLogic>();
        
        int initialSize = pipoList.Count;
        
        // The first candidate is captured before selection so it can be put at the front
        // afterwards.
        Pipo details = pipoList.FirstOrDefault();

        if (logic != null && logic.Prediction != null && logic.Prediction.ChainedFromPrediction != null)
        {
            var pastTargetUIDs = logic.Prediction.ChainedFromPrediction.saveData.targetUIDs;

            var priority1 = pipoList.Where(t => pastTargetUIDs.Contains(t.UID)).ToList();
            
            pipoList = EventSelectorHelper.SelectNumberGeneric(pipoList, this, priority1);
        }
        else
        {
            pipoList = EventSelectorHelper.SelectNumberGeneric(pipoList, this);
        }

        // Remove does nothing when the selection skipped details. In that case details is still
        // prepended, and the result grows by one.
        if (filterOnlyFirst && details != null)
        {
            pipoList.Remove(details);
            var newList = new List<Pipo> { details };
            newList.AddRange(pipoList);
            pipoList = newList;
        }

        Cat.Debug.Log($"[THREAT] [SELECT] - Selected Pips {pipoList.Count} / {initialSize}");

        return pipoList;
    }

    public override string GetFiltersText(bool plural = false)
    {
        if (pipSelectionFilters.inverted)
        {
            // we're negating those filters, and as such, we can't say "unemployed pip"
            return string.Empty;
        }

        pipSelectionFilters.plural = plural;
        string filters = pipSelectionFilters.GetPrettyName(false);
        if (filters.IsNullOrEmpty())
        {
            return string.Empty;
        }

        return " " + filters;
    }
}
