/*
 * Fills the Agepedia panel for a VIP definition with an optional scale-gem bonus row and two event
 * lists built from all non-merged events. An event goes into the adding list when a
 * NewPipoEventSelector among its logic prefab's selectors, or a SetVIPEffect anywhere under the
 * prefab, refers to this VIP. The eventsAdding list prevents duplicate rows and also keeps those
 * events out of the using list. The using list takes the remaining events whose PipoEventSelector
 * or SSGA other-pips filter names the VIP.
 */
using System.Collections.Generic;
using UnityEngine;

public class AgepediaVIPInfoUI : AgepediaCustomInfoUI
{
    public InfoContainerUI generalUI;
    public InfoContainerUI scaleBonusUI;
    public InfoContainerUI eventsAddingInfoUI;
    public InfoContainerUI eventsUsingInfoUI;
    public void SetDefinition(VipDefinition vipDef)
    {
        // General info (gems)
        generalUI.SetTitle("general", "info_vip_general", true);
        generalUI.Hide();
        // The gem row is added only when ShowIf, given IsProducingScaleGems, returns true; for
        // example, a max of 2 shows css_effect_gems with "2" and the gem type's name.
        if(scaleBonusUI.ShowIf(vipDef.IsProducingScaleGems()))
        {
            scaleBonusUI.SetTitle(SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.ScaleDefinition), "info_scalebonus", true);
            scaleBonusUI.AddItem(vipDef.producedScaleGem.type.sprite, new LocKey("css_effect_gems", vipDef.producedScaleGem.max.ToString(), vipDef.producedScaleGem.type.GetPrettyName()));
        }

        // Events that add it
        eventsAddingInfoUI.SetTitle("from", "info_vip_from", true);
        var allEventDefinitions = Game.I.eventController.GetAllEventDefinitions();
        List<EventDefinition> eventsAdding = new List<EventDefinition>();
        foreach (EventDefinition eDef in allEventDefinitions)
        {
            if(eDef.IsMergedInAgepedia)
            {
                continue;
            }
            foreach (var esComp in eDef.EventLogicPrefab.Selectors)
            {
                if (esComp is NewPipoEventSelector newPipoSelector)
                {
                    if (newPipoSelector.pipSelectionFilters.vipDefinition == vipDef && !eventsAdding.Contains(eDef))
                    {
                        eventsAddingInfoUI.AddItem(eDef);
                        eventsAdding.Add(eDef);
                    }
                }
            }
            // Passing true includes inactive children, so a SetVIPEffect on a disabled child
            // object still counts.
            var chAssets = eDef.EventLogicPrefab.GetComponentsInChildren<EventEffect>(true);
            foreach (var chAsset in chAssets)
            {
                if(chAsset is SetVIPEffect svipEffect)
                {
                    if(svipEffect.vipDefinition == vipDef && !eventsAdding.Contains(eDef))
                    {
                        eventsAddingInfoUI.AddItem(eDef);
                        eventsAdding.Add(eDef);
                    }
                }
            }
        }

        // Events that have this VIP as an option
        eventsUsingInfoUI.SetTitle("to", "info_vip_to", true);
        foreach (EventDefinition eDef in allEventDefinitions)
        {
            if(eDef.IsMergedInAgepedia)
            {
                continue;
            }
            if (!eventsAdding.Contains(eDef))
            {
                bool addEv = false;
                // The first PipoEventSelector naming this VIP adds the row and breaks the loop;
                // selectors of other types or naming another VIP are skipped.
                foreach (var esComp in eDef.EventLogicPrefab.Selectors)
                {
                    if (esComp is PipoEventSelector e)
                    {
                        if (e.pipSelectionFilters.vipDefinition != vipDef)
                        {
                            continue;
                        }
                        eventsUsingInfoUI.AddItem(eDef);
                        addEv = true;
                        break;
                    }
                }
                if (!addEv)
                {
                    var changeAssignment = eDef.EventLogicPrefab.SSGA;
                    // The SSGA filter is consulted only when no selector matched, and it compares
                    // IDs after a null check, so each event gets at most one row in this list.
                    if (changeAssignment.otherPipsFilters.vipDefinition != null && changeAssignment.otherPipsFilters.vipDefinition.ID == vipDef.ID)
                    {
                        eventsUsingInfoUI.AddItem(eDef);
                    }
                }
            }
        }
    }
}
