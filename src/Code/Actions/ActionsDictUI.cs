/*
 * Builds and maintains a panel of per-filter counters over game elements and lets a counter
 * highlight the elements it matches. By default the elements are pips; the subclasses count
 * buildings or creatures instead. InitialiseCO clones one ActionsUISingle per CountFilter and keys
 * the filters by their key. RefreshCount then counts every element against each filter and decides
 * whether the panel appears, deferring until SetDataAvailable has been called and, while the panel
 * is active, until SetDataShown. Subclasses swap the element source through GetAll and the three
 * availability tests, and PulseFiltered uses that same source to highlight matches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cat.Localization;
using UnityEngine.UI;

/// <summary>
/// One counter definition: key identifies it in filtersDict and its tooltip, filter decides which
/// elements it counts, and def, when set, supplies the counter's display and ConnectToAgepedia link
/// in place of icon.
/// </summary>
public class CountFilter
{
    public string key;
    public Sprite icon;
    public System.Func<GameElement, bool> filter;
    /// <summary>
    /// Filled in by InitialiseCO with the counter UI cloned for this filter.
    /// </summary>
    public ActionsUISingle ui;
    public GameElementDefinition def;

    /// <summary>
    /// Called instead of scanning every element, only when the owning panel's UseFastCount is set;
    /// the per-element filter is still used for availability splits and pulses.
    /// </summary>
    public System.Func<int> fastCount;
    /// <summary>
    /// Optional; when it returns true, RefreshCount force-shows this counter's UI if that UI is
    /// currently inactive.
    /// </summary>
    public System.Func<bool> showCheck;

    public bool canPulse = true;
}

public class ActionsDictUI : GameUIElement 
{
    public TextUI headerTextUI;
    public GameObject noneUI;
    public GameObject parentUIGo;
    public ActionsUISingle prefabPipsUI;
    /// <summary>
    /// Filled by InitialiseCO; a duplicate key overwrites the earlier entry, so only the last
    /// filter with that key is refreshed and pulsed.
    /// </summary>
    protected Dictionary<string, CountFilter> filtersDict;

    /// <summary>
    /// showZeroed keeps zero counters visible and lets a panel with no matches appear,
    /// showFirstZeroed exempts only the first counter from hiding, showIfAtLeastTwoDifferentTypes
    /// requires two counters above zero, separateAvailability switches counters to three-way
    /// counts, and alwaysShown activates the panel regardless.
    /// </summary>
    public bool showFirstZeroed;
    public bool showZeroed;
    public bool showIfAtLeastTwoDifferentTypes;
    public bool separateAvailability;
    public bool alwaysShown;

    public bool UseFastCount;

    /// <summary>
    /// IsShown tracks whether the panel's data is on screen, PendingRefresh records a RefreshCount
    /// that was skipped so a later call can run it, and DataAvailable gates all counting.
    /// </summary>
    public bool IsShown;
    private bool PendingRefresh;
    private bool DataAvailable;

    public IEnumerator InitialiseCO(List<CountFilter> filters, string titleKey, bool isForFood = false)
    {
        // The panel stays hidden until a RefreshCount decides it should appear.
        parentUIGo.SetActiveFast(false);
        
        // The localization component keeps the header translated later on; the direct assignment
        // sets the text now so the loading message can reuse it.
        headerTextUI.GetOrAddComponent<uGUILocalization>().key = titleKey;
        headerTextUI.Text = LocalizationEngine.GetText(titleKey);
        Game.I.gameLoader.r.LoadingMessage.SetMessage(
            LocalizationEngine.GetText("loading_ui_specific", headerTextUI.Text));

        filtersDict = new Dictionary<string, CountFilter>();
        for (int iFilter = 0; iFilter < filters.Count; iFilter++)
        {
            var filter = filters[iFilter];

            // Each clone is parented under this panel with its local position and scale reset, so
            // it lays out like the prefab.
            ActionsUISingle uiPips = prefabPipsUI.Clone();
            Transform trPip = uiPips.transform;
            trPip.SetParent(transform);
            trPip.localPosition = Vector3.zero;
            trPip.localScale = Vector3.one;

            if (filter.def != null)
            {
                uiPips.Assign(filter.def, default(ToggledInt), default(LocKey), default(LocKey), false, true, InfoType.Name, 0, true, false);
            }
            else
            {
                uiPips.SetIcon(filter.icon);
            }

            // Hiding at zero follows showZeroed, except for the first counter when showFirstZeroed
            // is set.
            uiPips.hideIfZero = !showZeroed;
            if (iFilter == 0 && showFirstZeroed)
            {
                uiPips.hideIfZero = false;
            }

            uiPips.filter = filter;
            uiPips.dictUI = this;

            if (filter.def != null)
            {
                uiPips.ConnectToAgepedia(filter.def, InfoType.Name);
                
            }
            else
            {
                uiPips.ConnectTooltip(filter.key);
            }

            uiPips.name = "ActionsUI_Pips_" + filter.key;
            filter.ui = uiPips;
            filtersDict[filter.key] = filter;

            // Food panels: button 0 toggles DisabledAsFood_Pips and button 1 toggles
            // DisabledAsFood_Creatures on the filter's ResourceType, then the buildings handler
            // re-evaluates building status; the "NoFood" counter gets no toggles.
            if (isForFood)
            {
                ResourceType def = (ResourceType) filter.def;
                
                ActionButton buttonPip = uiPips.actionButtons[0];
                ActionButton buttonCreature = uiPips.actionButtons[1];

                if (filter.key == "NoFood")
                {
                    buttonPip.transform.parent.SetActive(false);
                    buttonCreature.transform.parent.SetActive(false);
                }
                else
                {
                    buttonPip.transform.parent.SetActive(true);
                    buttonCreature.transform.parent.SetActive(true);

                    // The delegates capture this iteration's def and filter, so each button flips
                    // only its own resource's flag.
                    buttonPip.action = delegate
                    {
                        def.DisabledAsFood_Pips = !((ResourceType)filter.def).DisabledAsFood_Pips;
                        Game.I.buildingsHandler.HandleBuildingStatusChange(true);
                    };
                    
                    buttonCreature.action = delegate
                    {
                        def.DisabledAsFood_Creatures = !((ResourceType)filter.def).DisabledAsFood_Creatures;
                        Game.I.buildingsHandler.HandleBuildingStatusChange(true);
                    };
                }
            }
            
            uiPips.SetActive(false);

            // Outside a blocking load, the coroutine yields whenever the map controller reports
            // the frame's time used, which spreads clone creation over several frames.
            if (!MapController.BLOCKING_LOAD)
            {
                Game.I.gameLoader.r.LoadingMessage.SetLoadingPercent(iFilter * 1.0f / 0.5f); // OK for Loading fake Progression
                
                if (Game.I.mapController.CheckFrameElapsed())
                    yield return null;
            }
        }
    }
    
    public void Pulse(PulseType pulseType = PulseType.Neutral)
    {
        // Pulses the tab icon of the parent object, which must carry a TabButton.
        parentUIGo.GetComponent<TabButton>().groupIconUI.Pulse(pulseType);
    }

    public void Pulse(string key, PulseType pulseType = PulseType.Neutral, bool desaturate = false)
    {
        // An unknown key does nothing; otherwise the counter UI pulses and then the matching game
        // elements do.
        if (!filtersDict.ContainsKey(key)) return;

        var filter = filtersDict[key];
        
        filter.ui.Pulse(pulseType);
        PulseFiltered(key, pulseType, desaturate);
    }

    public void SetDataShown()
    {
        // Calling this again while already shown does nothing; the first call runs any refresh
        // deferred while hidden.
        if (IsShown) return;
            
        IsShown = true;
        if (PendingRefresh)
        {
            RefreshCount();
        }
    }

    public void SetDataHidden()
    {
        IsShown = false;
    }

    public void SetDataAvailable()
    {
        // Until this is called, every RefreshCount only marks itself pending.
        DataAvailable = true;
    }
    
    /// <summary>
    /// forced bypasses only the hidden-panel deferral, not the DataAvailable gate.
    /// </summary>
    public void RefreshCount(bool forced = false)
    {
        if (!DataAvailable)
        {
            PendingRefresh = true;
            return;
        }
        
        // Deferral applies only to an active panel that is not shown; an inactive panel still
        // counts so it can decide to activate itself.
        if (parentUIGo.activeSelf && !IsShown && !forced)
        {
            PendingRefresh = true;
            return;
        }

        PendingRefresh = false;
                
        int itemsCount = 0;
        int itemsTypesAvailable = 0;
        
        var all = GetAll(listAll);
        
        // The three tests run independently, so one element can land in several of the lists or in
        // none.
        if (separateAvailability)
        {
            list1.Clear();
            list2.Clear();
            list3.Clear();
            foreach (GameElement c in all) 
            {
                if (List1Check(c))
                {
                    list1.Add(c);
                }

                if (List2Check(c))
                {
                    list2.Add(c);
                }
                
                if (List3Check(c))
                {
                    list3.Add(c);
                }
            }
        }
        
        foreach (CountFilter filter in filtersDict.Values)
        {
            // Counters whose definition is unknown or locked are skipped: their UI is not updated
            // and they add nothing to the totals. Filters without a def are always counted.
            if (filter.def == null || (!filter.def.IsUnknown() && !filter.def.IsLocked()))
            {
                if (!filter.ui.isActiveAndEnabled && filter.showCheck != null && filter.showCheck())
                {
                    filter.ui.ForceShow();
                }
            
                int thisFilterCount = 0;
                if (UseFastCount)
                {
                    thisFilterCount = filter.fastCount();
                }
                else
                {
                    foreach (GameElement c in all)
                    {
                        if (filter.filter(c))
                        {
                            thisFilterCount++;
                        }
                    }
                }
                
                // Count Availabilities
                if (separateAvailability)
                {
                    // In separated mode the counter shows the three list counts, while
                    // thisFilterCount still feeds the panel totals below.
                    int available = 0;
                    foreach (GameElement e in list1)
                    {
                        if (filter.filter(e))
                        {
                            available++;
                        }
                    }

                    int unavailable = 0;
                    foreach (GameElement e in list2)
                    {
                        if (filter.filter(e))
                        {
                            unavailable++;
                        }
                    }

                    int adult = 0;
                    foreach (GameElement e in list3)
                    {
                        if (filter.filter(e))
                        {
                            adult++;
                        }
                    }

                    filter.ui.SetSeparated(available, unavailable, adult);
                }
                else
                {
                    filter.ui.SetTotal(thisFilterCount);

                    // Example: a resource with MaxAsFood 10 gets "/10" appended to the text
                    // SetTotal left; MaxAsFood 0 or a non-resource def appends nothing.
                    ResourceType resourceType = filter.def as ResourceType;
                    if (resourceType != null && resourceType.MaxAsFood > 0)
                    {
                        filter.ui.textUI.Text += $"/{resourceType.MaxAsFood}";
                    }
                }

                // Example: counts of 3, 0 and 2 give itemsCount 5 and itemsTypesAvailable 2.
                itemsCount += thisFilterCount;
                if (thisFilterCount > 0)
                    itemsTypesAvailable++;
            }
        }

        // CHECKS
        bool setShown = true;

        // With counts 3 and 0 and showIfAtLeastTwoDifferentTypes set, only one type is present, so
        // the panel is not activated; showZeroed is checked only when this rule passes.
        if (showIfAtLeastTwoDifferentTypes && itemsTypesAvailable < 2)
        {
            setShown = false;
        }
        else if (!showZeroed && itemsCount == 0)
        {
            setShown = false;
        }
        
        
        // The panel is only activated here, never deactivated, so once shown it stays active
        // through later refreshes with smaller counts.
        if (setShown || alwaysShown)
        {
            DataAvailable = true;
            parentUIGo.SetActiveFast(true);
        }

        // The "none" placeholder appears only inside an active panel whose counted filters total
        // zero.
        noneUI.SetActiveFast(parentUIGo.activeSelf && itemsCount == 0);
    }

    /// <summary>
    /// Shared by all panels; each PulseFiltered call clears and refills one of them, so the
    /// contents hold only until the next pulse.
    /// </summary>
    public static List<Creature> pulseCache_creatures = new List<Creature>(); 
    public static List<Building> pulseCache_buildings = new List<Building>(); 
    
    /// <summary>
    /// Collects the elements matching key's filter, then either pulses them all desaturated or
    /// cycles through them; zoomIndex is passed by reference, so its updated value persists in the
    /// field between calls.
    /// </summary>
    protected virtual void PulseFiltered(string key, PulseType pulseType, bool desaturate)
    {
        if (pulseCache_creatures.Count > 0)
        {
            pulseCache_creatures.Clear();
        }

        var all = GetAll(listAll);
        
        foreach (GameElement c in all) 
        {
            var filter = filtersDict[key];
            if (filter.filter(c))
            {
                pulseCache_creatures.Add(c as Creature);
            }
        }

        if (desaturate)
        {
            PulseUtilities.EnablePulseDesaturated(pulseCache_creatures.ConvertAll(x => (GameElement)x), pulseType);
        }
        else
        {
            PulseUtilities.PulseCycling(pulseCache_creatures, ref zoomIndex, pulseType, true);
        }
    
    }

    /// <summary>
    /// Refills the supplied buffer with every pip and returns that same list, so the result is
    /// overwritten by the next GetAll call.
    /// </summary>
    protected virtual List<GameElement> GetAll(List<GameElement> listAll)
    {
        listAll.Clear();
        foreach (var pip in Game.I.pipsHandler.GetAllPips())
        {
            listAll.Add(pip);
        }

        return listAll;
    }
    
    protected List<GameElement> listAll = new List<GameElement>();
    private List<GameElement> list1 = new List<GameElement>();
    private List<GameElement> list2 = new List<GameElement>();
    private List<GameElement> list3 = new List<GameElement>();

    protected int zoomIndex = 0;

    /// <summary>
    /// The three availability tests feed SetSeparated; subclasses override all three for their
    /// element type, and the base versions cast to Pipo.
    /// </summary>
    protected virtual bool List1Check(GameElement c)
    {
        return ((Pipo) c).IsWorkableAndFree(WorkAction.NONE);
    }
    
    protected virtual bool List2Check(GameElement c)
    {
        return ((Pipo) c).WorkableAndBusy;
    }

    protected virtual bool List3Check(GameElement c)
    {
        return ((Pipo) c).UnworkableAdult;
    }

    public void Clear()
    {
        // filtersDict must already be built by InitialiseCO.
        foreach (var pip in filtersDict)
        {
            pip.Value.ui.Clear();
        }
    }

    public void RefreshUI()
    {
        // Syncs both food toggles with each resource's DisabledAsFood flags; every filter def must
        // be a ResourceType and every counter UI must have two action buttons.
        foreach (var item in filtersDict)
        {
            var valueDef = (ResourceType) item.Value.def;
            
            item.Value.ui.actionButtons[0].isToggleable = true;
            item.Value.ui.actionButtons[0].KeepPressed(valueDef.DisabledAsFood_Pips);
            item.Value.ui.actionButtons[1].isToggleable = true;
            item.Value.ui.actionButtons[1].KeepPressed(valueDef.DisabledAsFood_Creatures);
        }
    }
}

/// <summary>
/// Building variant: the lists split buildings under construction, built ones, and ruined,
/// abandoned or unreachable ones.
/// </summary>
public class ActionsDictUI_Buildings : ActionsDictUI
{
    protected override void PulseFiltered(string key, PulseType pulseType, bool desaturate)
    {
        if (pulseCache_buildings.Count > 0)
        {
            pulseCache_buildings.Clear();
        }

        var all = GetAll(listAll);
        
        foreach (GameElement c in all) 
        {
            var filter = filtersDict[key];
            if (filter.filter(c))
            {
                pulseCache_buildings.Add(c as Building);
            }
        }

        if (desaturate)
        {
            PulseUtilities.EnablePulseDesaturated(pulseCache_buildings.ConvertAll(x => (GameElement)x), pulseType);
        }
        else
        {
            PulseUtilities.PulseCycling(pulseCache_buildings, ref zoomIndex, pulseType);
        }
    }

    /// <summary>
    /// Same buffer rule as the base: the passed list is cleared, refilled with every building and
    /// returned.
    /// </summary>
    protected override List<GameElement> GetAll(List<GameElement> list)
    {
        list.Clear();
        foreach (var building in Game.I.buildingsHandler.AllBuildings())
        {
            list.Add(building);
        }

        return list;
    }

    protected override bool List1Check(GameElement c)
    {
        return (c as Building).IsInBuildup;
    }

    protected override bool List2Check(GameElement c)
    {
        return (c as Building).IsBuilt;
    }

    protected override bool List3Check(GameElement c)
    {
        var a = c as Building;
        return a.IsRuined || a.IsAbandonedOrOffSeason || a.IsUnreachable;
    }
}

/// <summary>
/// Creature variant: the lists split wild creatures outside the village, adults in the village and
/// children in the village.
/// </summary>
public class ActionsDictUI_Creatures : ActionsDictUI
{
    protected override void PulseFiltered(string key, PulseType pulseType, bool desaturate)
    {
        if (pulseCache_creatures.Count > 0)
        {
            pulseCache_creatures.Clear();
        }

        var all = GetAll(listAll);
        
        foreach (GameElement c in all) 
        {
            var filter = filtersDict[key];
            if (filter.filter(c))
            {
                pulseCache_creatures.Add(c as Creature);
            }
        }

        
        
        if (desaturate)
        {
            PulseUtilities.EnablePulseDesaturated(pulseCache_creatures.ConvertAll(x => (GameElement)x), pulseType);
        }
        else
        {
            PulseUtilities.PulseCycling(pulseCache_creatures, ref zoomIndex, pulseType, true);
        }
    }

    protected override List<GameElement> GetAll(List<GameElement> list)
    {
        list.Clear();
        foreach (Creature creature in Game.I.creaturesHandler.GetAllCreatures())
        {
            list.Add(creature);
        }

        return list;
    }

    protected override bool List1Check(GameElement c)
    {
        return !((Creature) c).InVillage && ((Creature) c).definition.isWild;
    }

    protected override bool List2Check(GameElement c)
    {
        return ((Creature) c).InVillage && !((Creature) c).IsChild;
    }

    protected override bool List3Check(GameElement c)
    {
        return ((Creature) c).InVillage && ((Creature) c).IsChild;
    }
}
