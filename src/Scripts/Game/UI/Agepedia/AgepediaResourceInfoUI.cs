/*
 * Fills the Agepedia panel for a resource type with sections linking it to buildings and jobs.
 * SetDefinition walks the unlocked building definitions three times: for buildings that produce
 * it, require it as input, and use it in their build cost. It then lists related resources for
 * trait or class resources, and the jobs whose training cost includes it. Each of these sections
 * except related resources is shown only when it received at least one row, tracked by a found
 * flag reset before every scan.
 */
using Cat.Localization;
using UnityEngine;

public class AgepediaResourceInfoUI : AgepediaCustomInfoUI
{
    public InfoContainerUI generalInfoUI;
    public InfoContainerUI producedByInfoUI;
    public InfoContainerUI inputToInfoUI;
    public InfoContainerUI usedToBuildInfoUI;
    public InfoContainerUI relatedResourcesInfoUI;
    public InfoContainerUI relatedJobsInfoUI;
    public void SetDefinition(ResourceType rDef)
    {
        // General info
        generalInfoUI.SetTitle("general", "info_resource_general", true);
        generalInfoUI.SetActive(false);

        // Produced by: find different buildings with possible tasks and activities
        producedByInfoUI.SetTitle("arrow", "info_resource_producedby", true);
        bool found = false;
        foreach (var bDef in Game.I.buildingsHandler.GetAllUnlockedDefinitions())
        {
            // Either direct production or production as a task qualifies, and a building matching
            // both still gets one row.
            if (bDef.CanProduceResourceType(rDef) || bDef.CanProduceResourceTypeAsTask(rDef))
            {
                producedByInfoUI.AddItem(bDef);
                found = true;
            }
        }
        producedByInfoUI.SetActive(found);

        // Input: find where it needs to be given to specific buildings to be used
        inputToInfoUI.SetTitle("arrow", "info_resource_inputto", true);
        found = false;
        foreach (var bDef in Game.I.buildingsHandler.GetAllUnlockedDefinitions())
        {
            if (bDef.IsUnlocked() && bDef.RequiresInputResource(rDef))
            {
                inputToInfoUI.AddItem(bDef);
                found = true;
            }
        }
        inputToInfoUI.SetActive(found);

        // Used to build: points to buildings for which a particular resource is part of the build cost.
        usedToBuildInfoUI.SetTitle("build", "info_resource_build", true);
        found = false;
        foreach (BuildingDefinition bDef in Game.I.buildingsHandler.GetAllUnlockedDefinitions())
        {
            // found2 records whether any build cost entry has this resource's ID. The inner loop
            // stops at the first match, so a building costing the resource in several entries is
            // listed once.
            bool found2 = false;
            foreach (Resource res in bDef.BuildCost.Resources)
            {
                if (res.type.ID == rDef.ID)
                {
                    found2 = true;
                    break;
                }
            }
            if (bDef.IsUnlocked() && found2)
            {
                usedToBuildInfoUI.AddItem(bDef);
                found = true;
            }
        }
        usedToBuildInfoUI.SetActive(found);

        // Related resources (only trait or class) - all related resources defined for that trait
        relatedResourcesInfoUI.Clear();
        relatedResourcesInfoUI.SetTitle("resource", "info_resource_related", true);
        // Only trait or class resources list their SpecificResources; a plain resource hides the
        // section.
        if(rDef.IsTraitOrClass)
        {
            relatedResourcesInfoUI.SetActive(true);
            for(int i = 0; i < rDef.SpecificResources.Count; i++)
            {
                ResourceType specASPictures = rDef.SpecificResources[i];

                relatedResourcesInfoUI.AddItem(specASPictures);
            }
        } else
        {
            relatedResourcesInfoUI.SetActive(false);
        }

        // Related jobs: any job that requires this particular resource as resource cost to be trained.
        relatedJobsInfoUI.Clear();
        relatedJobsInfoUI.SetTitle("job", "info_resource_jobs", true);
        var allJobDefinitions = Game.I.pipsHandler.GetAllJobDefinitions();
        found = false;
        foreach(JobDefinition jDef in allJobDefinitions)
        {
            bool found3 = false;
            // found3 is set when any training cost entry has this resource's ID; for example, a
            // job costing wood then stone matches the stone resource on its second entry and stops
            // there.
            if (jDef.trainingCost.Resources != null)
            {
                for (int i = 0; i < jDef.trainingCost.Resources.Count; i++)
                {
                    if (jDef.trainingCost.Resources[i].type.ID == rDef.ID)
                    {
                        found3 = true;
                        break;
                    }
                }
            }
            if(jDef.trainingCost != null && jDef.trainingCost.Resources.HasElements() && found3)
            {
                relatedJobsInfoUI.AddItem(jDef);
                found = true;
            }
        }
        relatedJobsInfoUI.SetActive(found);
    }
}
