/*
 * Builds a recap panel that mirrors the game's resource pool GUI and refreshes its figures each
 * time the attached MessagePanel opens. On the first open, Initialise clones one class group per
 * non-internal resource class, in ordinal name order, and one entry per resource that matches the
 * active expansions. Later opens only run UpdateValues. Start must run before the panel first
 * opens, because it subscribes HandlePanelOpen to the panel's onOpen event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ResourcesRecapMenu : MonoBehaviour
{
    /// <summary>
    /// Cached in Start and used for next-turn gain and this-turn cost; current values are read
    /// through Game.I instead.
    /// </summary>
    private ResourcesHandler resourcesHandler;

    public ResourceClassPoolGUI recapPoolUIPrefab;

    public ResourcePopUpPool recapResUIPrefab;

    private MessagePanel panel;

    private bool initialised;

    /// <summary>
    /// Filled only by CreateRecapPoolUI and walked by UpdateValues, so UpdateValues does nothing
    /// before the first Initialise.
    /// </summary>
    private List<ResourceClassPoolGUI> classPoolUIs = new List<ResourceClassPoolGUI>();

    private void Start()
    {
        resourcesHandler = Game.I.resourcesHandler;
        panel = GetComponent<MessagePanel>();
        panel.onOpen += HandlePanelOpen;
    }

    private void HandlePanelOpen()
    {
        // Initialise is guarded by the initialised flag, so the recap groups are built on the
        // first open only.
        Initialise(Game.I.resourcesPoolGui);
        UpdateValues();
    }

    public void Initialise(ResourcesPoolGui resourcesPoolUI)
    {
        if (!initialised)
        {
            initialised = true;
            // Sorting a copy leaves the order of the source GUI's collection untouched.
            List<ResourceClassPoolGUI> sortedClassPoolUIs = resourcesPoolUI.ClassPoolUIs.ToList();
            // Ordinal comparison orders by character code, so a class named "Zinc" sorts before
            // one named "apple".
            sortedClassPoolUIs.Sort(delegate(ResourceClassPoolGUI x, ResourceClassPoolGUI y)
            {
                return string.CompareOrdinal(x.ClassTrait.name, y.ClassTrait.name);
            });
            foreach (ResourceClassPoolGUI item in sortedClassPoolUIs)
            {
                if (!item.ClassTrait.internalOnly)
                {
                    CreateRecapPoolUI(item);
                }
            }
            // The templates are hidden only after every clone has been made from them, so the
            // templates themselves never show in the recap.
            recapPoolUIPrefab.SetActive(false);
            recapResUIPrefab.SetActive(false);
        }
    }

    private void CreateRecapPoolUI(ResourceClassPoolGUI classPoolUI)
    {
        ResourceClassPoolGUI resourceClassPoolGUI = recapPoolUIPrefab.Clone();
        resourceClassPoolGUI.transform.localPosition = Vector3.zero;
        resourceClassPoolGUI.gameObject.name = "Recap_Pool_Class_" + classPoolUI.ClassTrait.name;
        resourceClassPoolGUI.Initialise(Game.I.resourcesPoolGui, classPoolUI.ClassTrait);
        classPoolUIs.Add(resourceClassPoolGUI);
        // The source entries only supply resource types; each recap entry is a fresh clone of
        // recapResUIPrefab.
        List<ResourcePopUpPool> resourcePopUps = classPoolUI.GetResourcePopUps();
        // Counts only the entries that pass the expansion check, so a class whose resources all
        // fail it ends up with an empty group that is hidden below.
        int resourceUICount = 0;
        ResourceType unknownResourceType = Game.I.resourcesHandler.unknownResourceType;
        foreach (ResourcePopUpPool item in resourcePopUps)
        {
            if (!item.ResourceType.MatchesExpansions)
            {
                continue;
            }
            resourceUICount++;
            ResourceType resourceType = item.ResourceType;
            bool hasResource = Game.I.resourcesHandler.Has(resourceType, 1);
            bool couldProduce = Game.I.researchHandler.CouldProduceResource(resourceType, false);
            // A resource is shown under its own type only if the player holds at least 1 of it or
            // research could produce it; otherwise it appears as the unknown type. Initialise runs
            // once, so this choice is made on the first open and is not revisited.
            ResourceType shownType = (hasResource || couldProduce) ? resourceType : unknownResourceType;
            ResourcePopUpPool resourcePopUpPool = recapResUIPrefab.Clone();
            resourcePopUpPool.transform.localPosition = Vector3.zero;
            resourcePopUpPool.gameObject.name = "Recap_Pool_" + shownType.name;
            resourcePopUpPool.Set(shownType);
            resourcePopUpPool.showCurrent = true;
            resourceClassPoolGUI.AddResourceUI(resourcePopUpPool);
        }
        if (resourceUICount == 0)
        {
            resourceClassPoolGUI.SetActive(false);
        }
    }

    /// <summary>
    /// For every recap entry, sets current and max, next-turn gain and this-turn cost, then
    /// recomputes the total modifier.
    /// </summary>
    public void UpdateValues()
    {
        foreach (ResourceClassPoolGUI classPoolUI in classPoolUIs)
        {
            foreach (ResourcePopUpPool resourcePopUp in classPoolUI.GetResourcePopUps())
            {
                resourcePopUp.SetCurrentAndMax(Game.I.resourcesHandler.GetCurrentResourceValueForType(resourcePopUp.ResourceType));
                resourcePopUp.SetNextTurnGain(resourcesHandler.GetNextTurnGain(resourcePopUp.ResourceType));
                resourcePopUp.SetThisTurnCost(resourcesHandler.GetThisTurnCost(resourcePopUp.ResourceType));
                resourcePopUp.RefreshTotalMod();
            }
        }
    }
}
