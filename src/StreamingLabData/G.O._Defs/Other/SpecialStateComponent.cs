/*
 * Keeps one target's list of BuildingSpecialStateLogic components and runs them through the turns.
 * ResetState sets the target and empties the list, and AddSS appends a state whose logic is set up
 * elsewhere. UpdateSpecialStates makes every state act, then steps each one and drops those that
 * are over. CheckEventReaction drops the states that an event clears. Every removal goes through
 * Remove, which takes the state off the list, notifies the target and clears the state.
 */
using System.Collections.Generic;

// The special states of a building or a terrain (ISSTarget): adding, refreshing, stepping each turn, clearing.
public class SpecialStateComponent
{
    private ISSTarget target;

    public List<BuildingSpecialStateLogic> SpecialStates = new List<BuildingSpecialStateLogic>();

    public int SpecialStatesNumber => SpecialStates.Count;

    // The creature special state that a state of this target gives to its workers
    public CreatureSpecialStateDefinition CSSDefForAddition
    {
        get
        {
            // Returns the first state in list order that assigns a creature state. States later in
            // the list are ignored even if they assign one too.
            for (int i = 0; i < SpecialStates.Count; i++)
            {
                if (SpecialStates[i].bssDef.assignedCSS != null)
                {
                    return SpecialStates[i].bssDef.assignedCSS;
                }
            }
            return null;
        }
    }

    public void ResetState(ISSTarget target, GameElementDefinition definition)
    {
        // The new target is stored before clearing, so the removal notifications and any feedback
        // refresh in ClearSpecialStates go to it.
        this.target = target;
        ClearSpecialStates();
    }

    public void AddSS(BuildingSpecialStateLogic ss)
    {
        SpecialStates.Add(ss);
    }

    public bool CanAddSpecialState(BuildingSpecialStateDefinition bssDef)
    {
        // Keeps at most one state per definition, matched by ID. A null definition cannot be added
        // either. AddSS itself checks neither rule.
        return bssDef != null && !HasSpecialState(bssDef);
    }

    // A state that is there already lasts again from the start: true if so
    public bool RefreshDuration(BuildingSpecialStateDefinition bssDef)
    {
        BuildingSpecialStateLogic ss = GetSpecialState(bssDef);
        if (ss == null)
        {
            return false;
        }
        // The duration goes back to the full TotalLastingTurns, without the extra turn that
        // Initialize may add while events show.
        ss.ForceRemainingTurns(ss.TotalLastingTurns);
        target?.AddSpecialStateNotification(ss);
        return true;
    }

    public bool HasSpecialState(BuildingSpecialStateDefinition bssDef)
    {
        return GetSpecialState(bssDef) != null;
    }

    public bool HasAnySpecialState(Alignment alignment = Alignment.NONE)
    {
        for (int i = 0; i < SpecialStates.Count; i++)
        {
            BuildingSpecialStateDefinition def = SpecialStates[i].bssDef;
            // NONE matches any state. Blocking also matches a state that blocks production or all
            // pips, whatever that state's own alignment is.
            if (alignment == Alignment.NONE
                || (alignment == Alignment.Blocking && (def.productionBlocked || def.allPipsBlocked))
                || def.alignment == alignment)
            {
                return true;
            }
        }
        return false;
    }

    public BuildingSpecialStateLogic GetSpecialState(int sequentialIndex)
    {
        // The index is not checked: anything outside 0 to SpecialStatesNumber-1 throws from the
        // list.
        return SpecialStates[sequentialIndex];
    }

    public BuildingSpecialStateLogic GetSpecialState(BuildingSpecialStateDefinition bssDef)
    {
        for (int i = 0; i < SpecialStates.Count; i++)
        {
            // States are compared by ID, so a different definition object with the same ID counts
            // as the same state.
            if (SpecialStates[i].bssDef.ID == bssDef.ID)
            {
                return SpecialStates[i];
            }
        }
        return null;
    }

    public void ClearSpecialState(BuildingSpecialStateDefinition bssDef)
    {
        BuildingSpecialStateLogic ss = GetSpecialState(bssDef);
        if (ss == null)
        {
            return;
        }
        Remove(ss);
        target?.RefreshFeedback();
    }

    // The target's feedback is refreshed when a state went (a building being reset has no feedback yet)
    public void ClearSpecialStates(Alignment ofAlignment = Alignment.NONE)
    {
        int before = SpecialStates.Count;
        // The loop walks backwards so that removing entry i does not shift the entries still to be
        // visited.
        for (int i = SpecialStates.Count - 1; i >= 0; i--)
        {
            if (ofAlignment == Alignment.NONE || SpecialStates[i].bssDef.alignment == ofAlignment)
            {
                Remove(SpecialStates[i]);
            }
        }
        if (SpecialStates.Count != before) target?.RefreshFeedback();
    }

    // Each turn: the states act, then those whose time is over end
    public void UpdateSpecialStates()
    {
        // Every state acts before any state expires, so a state on its last turn still deals its
        // damage. For example, with lastingTurns 1 it performs, then Step brings it to 0 and it is
        // removed.
        for (int i = SpecialStates.Count - 1; i >= 0; i--)
        {
            SpecialStates[i].Perform();
        }
        for (int i = SpecialStates.Count - 1; i >= 0; i--)
        {
            BuildingSpecialStateLogic ss = SpecialStates[i];
            if (ss.Step())
            {
                Remove(ss);
            }
            else
            {
                // target has no null check in this method or in CheckEventReaction, so ResetState
                // must have set it. States that remain send their notification again each turn.
                target.AddSpecialStateNotification(ss);
            }
        }
        target.RefreshFeedback();
    }

    public void CheckEventReaction(EventDefinition eventDef)
    {
        for (int i = SpecialStates.Count - 1; i >= 0; i--)
        {
            if (SpecialStates[i].CheckEventReaction(eventDef))
            {
                Remove(SpecialStates[i]);
            }
        }
        target.RefreshFeedback();
    }

    private void Remove(BuildingSpecialStateLogic ss)
    {
        // The state leaves the list first, then the target is told, and only then does Clear
        // destroy the component.
        SpecialStates.Remove(ss);
        target?.RemoveSpecialStateNotification(ss);
        if (ss != null)
        {
            ss.Clear();
        }
    }
}
