/*
 * Describes which event definitions a selector may target and how to label that choice. The `all`
 * flag accepts everything; otherwise each non-empty list (definitions, classes, traits) must be
 * satisfied, and empty lists impose nothing. ApplyFilters runs MatchesFilter over a list, and
 * PrettyName and Icon summarize the filter from its first entries.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Cat.Localization;

[Serializable]
public class EventSelectionFilters
{
    [Header("Filters")]
    public EventDefinition[] onlyWithDefs;
    public EventClass[] onlyWithClass;
	public EventTrait[] onlyWithTraits;

    /// <summary>
    /// When set, MatchesFilter accepts every event and the lists are ignored.
    /// </summary>
    public bool all;

    public List<EventDefinition> ApplyFilters(List<EventDefinition> events)
    {
        List<EventDefinition> matching = new List<EventDefinition>();
        foreach (EventDefinition e in events)
        {
            if (MatchesFilter(e))
                matching.Add(e);
        }
        return matching;
    }

    /// <summary>
    /// Lists combine with AND, but within the traits list one shared trait is enough. If all lists
    /// are empty, every event matches.
    /// </summary>
    public bool MatchesFilter(EventDefinition e)
    {
        if (all) return true;
        if (ListUtilities.HasElements(onlyWithDefs) && !onlyWithDefs.Contains(e))
            return false; //should not take those events
        if (ListUtilities.HasElements(onlyWithClass) && !onlyWithClass.Contains(e.GetMainClass()))
            return false;
        if (ListUtilities.HasElements(onlyWithTraits) && !onlyWithTraits.Any(e.HasTrait))
            return false;

        return true;
    }


    /// <summary>
    /// Labels prefer class, then definition, then trait, while Icon prefers definition, then trait,
    /// then class; a filter using several lists can show a label and an icon from different lists.
    /// </summary>
    public string PrettyName
    {
        get
        {
            if (all) return "ALL";
            if (ListUtilities.HasElements(onlyWithClass)) return onlyWithClass[0].PrettyName;
            if (ListUtilities.HasElements(onlyWithDefs)) return onlyWithDefs[0].GetPrettyName();
            if (ListUtilities.HasElements(onlyWithTraits)) return onlyWithTraits[0].GetPrettyName();
            return "E FILTER TODO";
        }
    }

    public Sprite Icon
    {
        get
        {
            if (all) return SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.EventDefinition);
            if (ListUtilities.HasElements(onlyWithDefs)) return onlyWithDefs[0].SpecificIcon;
            if (ListUtilities.HasElements(onlyWithTraits)) return onlyWithTraits[0].SpecificIcon;
            if (ListUtilities.HasElements(onlyWithClass)) return onlyWithClass[0].GetBasicSprite();
            return null;
        }
    }
}
