/*
 * Fills the Agepedia panel for a trait definition, choosing one of three layouts by the trait's
 * runtime type. A ResourceTagTrait shows the specific resources of its related tag resource. An
 * EventTrait lists every non-merged event that has the trait. Any other trait hides both sections.
 * The general section is titled and then hidden in every case.
 */
using System.Collections.Generic;
using UnityEngine;

public class AgepediaTraitInfoUI : AgepediaCustomInfoUI
{
    public InfoContainerUI generalUI;
    public InfoContainerUI relatedResourcesInfoUI;
    public InfoContainerUI eventsWithTagInfoUI;
    public InfoContainerUI eventsAffectingInfoUI;
    public void SetDefinition(TraitDefinition def)
    {
        // General
        generalUI.SetTitle("general", "info_label_general", true);
        generalUI.SetActive(false);

        // Events with tags?
        var eTrait = def as ResourceTagTrait;
        if(eTrait != null)
        {
            relatedResourcesInfoUI.SetActive(true);
            eventsWithTagInfoUI.SetActive(false);
            relatedResourcesInfoUI.Clear();
            relatedResourcesInfoUI.SetTitle("resource", "info_resource_related", true);
            var evRes = eTrait.RelatedTagResource;
            // With no related tag resource, a warning naming the trait is logged and the method
            // returns, leaving the resource section active with only its title.
            if (evRes == null)
            {
                Debug.LogWarning("No related tag resource for tag " + def.name);
                return;
            }
            List<ResourceType> allReferencedResources = evRes.SpecificResources;
            for (int i = 0; i < allReferencedResources.Count; i++)
            {
                ResourceType rDef = allReferencedResources[i];

                relatedResourcesInfoUI.AddItem(rDef);
            }
        } else if(def is EventTrait eventTrait)
        {
            relatedResourcesInfoUI.SetActive(false);
            eventsWithTagInfoUI.SetActive(true);
            eventsWithTagInfoUI.SetTitle("event", "info_eventtags_events", true);
            foreach (EventDefinition eDef in Game.I.eventController.GetAllEventDefinitions())
            {
                if (eDef.HasTrait(def) && !eDef.IsMergedInAgepedia)
                {
                    eventsWithTagInfoUI.AddItem(eDef);
                }
            }
        } else
        {
            relatedResourcesInfoUI.SetActive(false);
            eventsWithTagInfoUI.SetActive(false);
        }
    }
}
