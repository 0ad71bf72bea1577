/*
 * Creates new pips as targets instead of picking existing ones. The availability check always
 * passes, there are no initial candidates, and a real selection spawns ActualSelectionN pips.
 */
using System.Collections.Generic;

public class NewPipoEventSelector : PipoEventSelector
{
    public override bool CheckSelectionAvailable(out string error)
    {
        // always ok to spawn more pips
        error = string.Empty;
        return true;
    }

    protected override List<Pipo> GetInitialConditionTargets()
    {
        // nothing, as we're spawning new
        return new List<Pipo>();
    }

    protected override List<Pipo> SelectInternal(bool checkOnly)
    {
        List<Pipo> pipList = new List<Pipo>();
        // A check-only call returns an empty list, so nothing is spawned just to test the
        // selection.
        if (checkOnly)
        {
            return pipList;
        }

        for (var i = 0; i < ActualSelectionN(SelectionThreat); i++)
        {
            var pip = Game.I.pipsHandler.SpawnNewPip(pipSelectionFilters);
            Game.I.pipsHandler.Remove(pip);
            pip.Hide();
            pip.ClearSpecialState(Game.I.specialStatesHandler.HomelessCSS);
            pip.ClearSpecialState(Game.I.specialStatesHandler.HungryCSS);
            pipList.Add(pip);
        }

        return pipList;
    }

    public override string GetFiltersText(bool plural = false)
    {
        string filters = pipSelectionFilters.GetPrettyName(false);
        if (filters.IsNullOrEmpty())
        {
            return string.Empty;
        }

        return " " + filters;
    }
}
