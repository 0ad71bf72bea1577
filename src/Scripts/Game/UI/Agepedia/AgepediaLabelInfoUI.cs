/*
 * Fills the Agepedia panel for a label definition with its parameterized trait and two event
 * lists, both scanned from every event definition while skipping events merged in the Agepedia.
 * The first list takes events where a connection assignment, or a tag assignment whose trait is a
 * label trait, has this label's ID. The second list takes events whose SSGA other-pips filters, or
 * the filters of a PipoEventSelector on the logic prefab, require this label. Per-event flags keep
 * each event to at most one row in each list.
 */
using Cat.Localization;
using UnityEngine;

public class AgepediaLabelInfoUI : AgepediaCustomInfoUI
{
    public InfoContainerUI generalUI;
    public InfoContainerUI eventsAddingInfoUI;
    public InfoContainerUI eventsRemovingInfoUI;

    public void SetDefinition(LabelDefinition def)
    {
        // General traits
        generalUI.SetTitle("traits", "info_label_traits", true);
        // The info type is set before the trait row is added. Afterwards, every item in the
        // feedback list that carries an OnHoverTooltip has it enabled.
        generalUI.feedbackListUI.InfoType = InfoType.Description;
        generalUI.AddItem(def.TagAssignment.SelectAndGetParameterizedTrait());
        foreach (var item in generalUI.feedbackListUI.UIItems)
        {
            OnHoverTooltip comp = item.GetComponent<OnHoverTooltip>();
            if (comp != null)
            {
                comp.enabled = true;
            }
        }
        // Events adding?
        eventsAddingInfoUI.SetTitle("from", "info_label_from", true);
        var eventDefinitions = Game.I.eventController.GetAllEventDefinitions();
        foreach (EventDefinition eDef in eventDefinitions)
        {
            if (!eDef.IsMergedInAgepedia)
            {
                // The added flag is shared between connection and tag assignments, so an event
                // matching several entries, or both kinds, still gets one row.
                bool added = false;
                if (eDef.ConnectionAssignments != null)
                {
                    foreach (LabelDefinition ldef in eDef.ConnectionAssignments)
                    {
                        // Null entries are skipped, and labels are compared by ID rather than by
                        // reference.
                        if (ldef != null && ldef.ID == def.ID && !added)
                        {
                            eventsAddingInfoUI.AddItem(eDef);
                            added = true;
                        }
                    }
                }
                if (eDef.TagAssignments != null)
                {
                    foreach (TagAssignment ta in eDef.TagAssignments)
                    {
                        if (ta != null && ta.Trait is LabelTraitDefinition ltDef)
                        {
                            if (ltDef.LabelDef.ID == def.ID && !added)
                            {
                                eventsAddingInfoUI.AddItem(eDef);
                                added = true;
                            }
                        }
                    }
                }
            }
        }

        // Events removing?
        eventsRemovingInfoUI.SetTitle("to", "info_label_to", true);
        foreach (EventDefinition eDef in eventDefinitions)
        {
            if(eDef.IsMergedInAgepedia)
            {
                continue;
            }
            // SSGA is read without a null check, so every non-merged event needs a logic prefab
            // with it set.
            var changeAssignment = eDef.EventLogicPrefab.SSGA;
            bool removed = false;
            if (changeAssignment.otherPipsFilters.onlyWithTags.HasElements())
            {
                foreach (TraitDefinition tDef in changeAssignment.otherPipsFilters.onlyWithTags)
                {
                    if (tDef is LabelTraitDefinition ltDef)
                    {
                        if (ltDef.LabelDef.ID == def.ID && !removed)
                        {
                            eventsRemovingInfoUI.AddItem(eDef);
                            removed = true;
                        }
                    }
                }
            }
            // A single linked tag is checked as well; the removed flag stops a second row for an
            // event that already matched through onlyWithTags.
            if (changeAssignment.otherPipsFilters.onlyWithTagLink != null && changeAssignment.otherPipsFilters.onlyWithTagLink.ID == def.ID && !removed)
            {
                eventsRemovingInfoUI.AddItem(eDef);
                removed = true;
            }

            // Event selectors
            var eventSelectors = eDef.EventLogicPrefab.GetComponents<EventSelector>();
            foreach (var esComp in eventSelectors)
            {
                if (esComp is PipoEventSelector eSel)
                {
                    if (eSel.pipSelectionFilters.onlyWithTagLink != null && eSel.pipSelectionFilters.onlyWithTagLink.ID == def.ID && !removed)
                    {
                        eventsRemovingInfoUI.AddItem(eDef);
                        removed = true;
                    }
                    if (eSel.pipSelectionFilters.onlyWithTags.HasElements())
                    {
                        foreach (TraitDefinition tDef in eSel.pipSelectionFilters.onlyWithTags)
                        {
                            if (tDef is LabelTraitDefinition ltDef)
                            {
                                if (ltDef.LabelDef.ID == def.ID && !removed)
                                {
                                    eventsRemovingInfoUI.AddItem(eDef);
                                    removed = true;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
