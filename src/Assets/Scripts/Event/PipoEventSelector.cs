/*
 * Builds the list of pips an event may target. GetPossibleTargets starts from the subclass's
 * GetInitialConditionTargets, narrows it with pipSelectionFilters and then with the PipoEventLogic
 * effect checks. When a stage turns a non-empty list into an empty one, it records in errorStr
 * which stage did so. With filterOnlyFirst, one filtered pip is placed first, followed by the
 * other initial targets that pass only the effect check. Finally, pips already selected by a
 * continuous StartSequenceGeneralAnimation are removed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class PipoEventSelector : AliveEventSelector<Pipo>
{
    [Header("Filters")]
    public PipSelectionFilters pipSelectionFilters = new PipSelectionFilters();
    public bool filterOnlyFirst;
    public bool canTargetAnybody;

    public override GameDefinitionType DefinitionType => GameDefinitionType.PipDefinition;
    public override string TypeText => Cat.Localization.LocalizationEngine.GetText("ui_pip");

    /// <summary>
    /// Will yield the list that can be targeted by an event, before having any event logic.
    /// </summary>
    /// <returns></returns>
    protected abstract List<Pipo> GetInitialConditionTargets();

    /// <summary>
    /// Will yield the final list that can be targeted by this event
    /// </summary>
    public override List<Pipo> GetPossibleTargets()
    {
        List<Pipo> pipsList = GetInitialConditionTargets();
        var hadInitiallyElements = pipsList.Count > 0;

        // When either select_all or canTargetAnybody is set, the filters skip the check that
        // rejects pips whose special states bar them from events.
        pipsList = pipSelectionFilters.ApplyFilters(pipsList, select_all || canTargetAnybody);
        // The message is set only when this stage emptied a list that had elements, so it names
        // the filter responsible rather than an empty starting pool.
        if (hadInitiallyElements && pipsList.Count == 0)
        {
            this.errorStr = pipSelectionFilters.GetPrettyName();
        }
        var hasNowSomething = pipsList.Count > 0;

        pipsList = FilterOnEffects(pipsList, out var localErrorStr);
        if (hasNowSomething && pipsList.Count == 0)
        {
            this.errorStr = localErrorStr;
        }

        if (this.filterOnlyFirst)
        {
            var newPipsList = new List<Pipo>();

            // Picks one pip from the fully filtered list; if none can be chosen, the filtered list
            // is returned as it stands.
            var newPip = pipsList.ChooseOne(true);
            if (newPip == null)
            {
                Cat.Debug.LogWarning("Could not get the filtered pip for " + this.name);
                return pipsList;
            }
            newPipsList.Add(newPip);

            // Reloads the initial targets so the remaining entries skip the selection filters and
            // pass only the effect check. The chosen pip is removed here so it is not listed
            // twice.
            pipsList = GetInitialConditionTargets();
            pipsList = FilterOnEffects(pipsList, out var errStr);
            pipsList.Remove(newPip);

            newPipsList.AddRange(pipsList);
            pipsList = newPipsList;
        }

        // The component is used without a null check, so this selector needs a
        // StartSequenceGeneralAnimation on the same GameObject.
        StartSequenceGeneralAnimation anim = this.GetComponent<StartSequenceGeneralAnimation>();
        if (anim.keepTheSameSelectionForContinuous) {
            pipsList = pipsList.Where((Pipo w) => {
                return !anim.LatestData.selectedCreatures.Contains(w);
            }).ToList();
        }

        return pipsList;
    }

    /// <summary>
    /// YIelds the list of pips that can be targeted after applying effect conditions.
    /// </summary>
    List<Pipo> FilterOnEffects(List<Pipo> pips, out string errorStr)
    {
        errorStr = string.Empty;

        // The logic component is looked up lazily and cached. Without it, the list is returned
        // unchanged with an empty errorStr and a warning.
        if (this.pipoEL == null)
        {
            this.pipoEL = this.GetComponent<PipoEventLogic>();
        }

        if (pipoEL != null)
        {
            pips = this.pipoEL.FilterTargetsOnEffects(pips, out errorStr);
        }
        if (pipoEL == null)
        {
            Debug.LogWarning("Event " + this.name + " trying to check effects on no PipoEventLogic. Skipping it.");
        }

        return pips;
    }

    PipoEventLogic pipoEL;
}
