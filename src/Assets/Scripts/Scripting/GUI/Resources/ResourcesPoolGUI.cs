/*
 * Builds and maintains the resource pool panel. InitialiseCO must run first: it stores the
 * ResourcesHandler and creates one ResourcePopUpPool per pool-counting type inside a container per
 * class trait. Types are ordered by class position in orderedClassTraits, then by orderInClass.
 * RefreshShownKnownPopUps decides which entries and containers are visible and sizes the panel.
 * Modifier changes flow from UpdateModificationsDueToBuilding into pendingTypesToRefresh, which
 * LateUpdate drains at most once per frame through RefreshModifiers. UpdateContainer applies a
 * single incoming amount, sending scale gems to the scale UI instead of the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat;
using Cat.Localization;
using UnityEngine;
using Debug = Cat.Debug;

public class ResourcesPoolGui : HidingMenuHandler
{
    /// <summary>
    /// While false, scale-type resources never reach the pool; UpdateContainer routes them to the
    /// scale balance UI.
    /// </summary>
    public static bool SCALES_SHOWN_IN_POOL = false;

    public RectTransform foodHeader;

    public RectTransform othersHeader;

    public ResourceClassPoolGUI poolGUIPrefab;

    /// <summary>
    /// The list index gives the class display order. InitialiseCO appends the class trait of each
    /// shown type, so a trait can occur more than once, and IndexOf picks the first occurrence, so
    /// the configured order wins.
    /// </summary>
    [Reorderable]
    public List<ResourceTrait> orderedClassTraits = new();

    /// <summary>
    /// Only 1 or 2; it chooses between singleColumnWidth and doubleColumnWidth and is reloaded from
    /// saved options on each refresh.
    /// </summary>
    public int NColumns = 1;

    public bool showZeroed = true;

    ResourcesHandler resourcesHandler;

    /// <summary>
    /// Assigned in InitialiseCO and holds only types whose CountsAsPoolResource is true; lookups
    /// for other types find nothing.
    /// </summary>
    Dictionary<ResourceType, ResourcePopUpPool> resourcePopUpsDict;
    Dictionary<ResourceTrait, ResourceClassPoolGUI> classPoolGUIs = new();

    bool showZeroedResources =>  GConfig.I.showZeroedResources;

    bool showZeroedClassPools => GConfig.I.showZeroedClassPools;

    public IEnumerable<ResourceClassPoolGUI> ClassPoolUIs => classPoolGUIs.Values;

    public ValuedIconUI ResourceCapUI;

    public ActionButton enlargeButton;
    public ActionButton zeroedButton;

    public int singleColumnWidth = 96;
    public int doubleColumnWidth = 132;

    public static bool CAP_SHARED_AMONG_RESOURCES = false;

    /// <summary>
    /// When true, calls without commit only raise UpdateModsFlagged and return early.
    /// </summary>
    public static bool OPTIMIZE_BUILDING_REFERSH = false;
    public static bool VERBOSE_BUILDING_REFERSH = false;
    public bool UpdateModsFlagged = false;

    /// <summary>
    /// Cleared on each refresh, then filled with the types that became visible for the first time
    /// in that pass.
    /// </summary>
    List<ResourceType> newlyShownResourceTypes = new();

    /// <summary>
    /// Preconfigured classes get their containers first, so they come before classes found only
    /// through resource types. The loop then covers as many sorted entries as there are resource
    /// containers. Afterwards the column and zeroed toggles are bound, and Initialise is called
    /// last.
    /// </summary>
    public IEnumerator InitialiseCO(ResourcesHandler resourcesHandler)
    {
        this.resourcesHandler = resourcesHandler;
        int nResourceTypes = resourcesHandler.resourceContainers.Count;
        resourcePopUpsDict = new Dictionary<ResourceType, ResourcePopUpPool>();

        List<ResourceType> resourceTypes = resourcesHandler.GetAllResourceTypes();

        foreach (ResourceTrait cTrait in orderedClassTraits)
        {
            CheckOrCreateClassUI(cTrait);
        }

        foreach (ResourceType rType in resourceTypes)
        {
            if (ShouldShowInResourcePool(rType))
            {
                orderedClassTraits.Add(rType.GetClassTrait());
                CheckOrCreateClassUI(rType.GetClassTrait());
            }
        }

        // Example: if class A sits at index 0 and class B at index 1, every A type sorts before
        // every B type; within a class, a lower orderInClass comes first.
        resourceTypes.Sort((ResourceType rType1, ResourceType rType2) =>
        {
            if (rType1.GetClassTrait() != rType2.GetClassTrait())
            {
                return orderedClassTraits.IndexOf(rType1.GetClassTrait()) - orderedClassTraits.IndexOf(rType2.GetClassTrait());
            }

            return rType1.orderInClass - rType2.orderInClass;
        });
        float maxPercent = nResourceTypes;
        Game.I.gameLoader.r.LoadingMessage.SetMessage(LocalizationEngine.GetText("loading_resources"));
        for (var i = 0; i < nResourceTypes; i++)
        {
            var resourceType = resourceTypes[i];
            if (ShouldShowInResourcePool(resourceType))
            {
                ResourceTrait classTrait = resourceType.GetClassTrait();
                ResourcePopUpPool resCl = ResourcePopUp.GetPoolInstance();
                CheckOrCreateClassUI(classTrait);
                classPoolGUIs[classTrait].AddResourceUI(resCl);

                resCl.showCurrent = true;
                resCl.Set(resourceType);
                resCl.name = "PoolResource_" + resourceType.name;
                resCl.transform.localPosition = Vector3.zero;
                resourcePopUpsDict[resourceType] = resCl;

                // Outside blocking loads, progress is reported as i / count (5 of 20 gives 0.25),
                // and the coroutine yields only when the map controller reports its frame budget
                // spent.
                if (!MapController.BLOCKING_LOAD)
                {
                    Game.I.gameLoader.r.LoadingMessage.SetLoadingPercent((i * 1f) / maxPercent);
                    if (Game.I.mapController.CheckFrameElapsed())
                    {
                        yield return null;
                    }
                }
            }
        }

        // Hidden after cloning, so the template itself never shows as a class pool.
        poolGUIPrefab.SetActive(false);
        if (!Grid.SKIP_GRID_GENERATION_AT_AWAKE)
        {
            RefreshShownKnownPopUps();
        }

        // Each toggle is written to OConfig and the saved options before the refresh, because
        // RefreshShownKnownPopUps reloads both values from the saved options.
        enlargeButton.action = () =>
        {
            NColumns = NColumns == 1 ? 2 : 1;
            OConfig.Instance.nColumnsInResources = NColumns;
            Game.I.saveSystemOptions.SetInt("nColumnsInResources", NColumns);
            Game.I.saveSystemOptions.Save();
            RefreshShownKnownPopUps();
        };

        zeroedButton.action = () =>
        {
            showZeroed = !showZeroed;
            OConfig.Instance.showZeroedResources = showZeroed;
            Game.I.saveSystemOptions.SetBool("showZeroedResources", showZeroed);
            Game.I.saveSystemOptions.Save();
            RefreshShownKnownPopUps();
        };

        Initialise();
    }

    bool ShouldShowInResourcePool(ResourceType rType)
    {
        return rType.CountsAsPoolResource;
    }

    /// <summary>
    /// Does nothing if a container for the trait already exists, so repeated calls for one class
    /// are harmless.
    /// </summary>
    void CheckOrCreateClassUI(ResourceTrait rClassTrait)
    {
        if (!classPoolGUIs.ContainsKey(rClassTrait))
        {
            classPoolGUIs[rClassTrait] = poolGUIPrefab.Clone();
            classPoolGUIs[rClassTrait].transform.localPosition = Vector3.zero;
            classPoolGUIs[rClassTrait].name = "Pool_" + rClassTrait.name;
            classPoolGUIs[rClassTrait].Initialise(this, rClassTrait);
        }
    }

    public void Clear()
    {
        HideAllPopUps();
    }

    /// <summary>
    /// With checkShowingOnly, entries are only shown or hidden, and their data and amounts are not
    /// reset. RefreshModifiers uses this mode.
    /// </summary>
    public void RefreshShownKnownPopUps(bool checkShowingOnly = false)
    {
        if (Game.Ready && Game.I.saveSystemOptions != null)
        {
            showZeroed = Game.I.saveSystemOptions.GetBool("showZeroedResources", true);
            NColumns = Game.I.saveSystemOptions.GetInt("nColumnsInResources", 1);
        }

        newlyShownResourceTypes.Clear();
        int totalShown = 0;

        foreach (var resCont in resourcesHandler.resourceContainers.Values)
        {
            if (resCont.ResourceType == null)
            {
                continue;
            }

            if (!resourcePopUpsDict.ContainsKey(resCont.ResourceType))
            {
                continue;
            }

            ResourcePopUpPool resPop = resourcePopUpsDict[resCont.ResourceType];

            if (resCont.ResourceType.isInternal)
            {
                resPop.Hide();
                continue;
            }

            if (resCont.ResourceType.IsLocked())
            {
                resPop.Hide();
                continue;
            }

            // An entry counts as empty when its available amount, next-turn gain and this-turn
            // cost are all zero. It is then hidden if zeroed entries are switched off, or if
            // zeroed resources are off in GConfig and the type was never discovered.
            if (resCont.Available == 0 &&
                resourcesHandler.GetNextTurnGain(resCont.ResourceType) == 0 &&
                resourcesHandler.GetThisTurnCost(resCont.ResourceType) == 0)
            {
                if (!showZeroed || (!showZeroedResources && !resCont.discoveredOnce))
                {
                    resPop.Hide();
                    continue;
                }
            }

            totalShown++;

            if (!checkShowingOnly)
            {
                resPop.Set(resCont);
            }
            resPop.Show();
            if (!checkShowingOnly)
            {
                resPop.SetCurrentAndMax(resCont.CurrentWithoutAdded, false);
            }

            // discoveredOnce is set for every shown type, so a type discovered once can still be
            // shown later at zero unless showZeroed is off.
            if (!resCont.discoveredOnce)
            {
                newlyShownResourceTypes.Add(resCont.ResourceType);
            }

            resCont.discoveredOnce = true;
        }

        var width = NColumns == 1 ? singleColumnWidth : doubleColumnWidth;

        int nClassesShowing = 0;
        // With showZeroedClassPools, a container shows whenever it holds any entry. Otherwise it
        // needs at least one entry that is non-empty, or discovered while showZeroed is on.
        foreach (var classPool in classPoolGUIs.Values)
        {
            var itHasResources = classPool.NResources > 0;
            var shouldShow = false;
            if (showZeroedClassPools)
            {
                shouldShow = itHasResources;
            }
            else
            {
                var popUps = classPool.GetResourcePopUps();
                for (var i = 0; i < popUps.Count; i++)
                {
                    var pop = popUps[i];
                    var container = resourcesHandler.GetResourceContainer(pop.ResourceType);
                    var empty = container.Available == 0 &&
                                resourcesHandler.GetNextTurnGain(container.ResourceType) == 0 &&
                                resourcesHandler.GetThisTurnCost(container.ResourceType) == 0;
                    if ((showZeroed && container.discoveredOnce) || !empty)
                    {
                        shouldShow = true;
                        break;
                    }
                }
            }

            classPool.SetActive(shouldShow);

            if (shouldShow)
            {
                nClassesShowing++;
            }
        }

        // One 36-unit row per shown entry plus one extra row, then 10 padding. For example, 5
        // shown entries give 6 × 36 + 10 = 226, capped at the screen height in UI units minus 50.
        float height = (1 + totalShown) * 36;
        height += 10; //padding
        height = Mathf.Min(height, Screen.height / UIUtils.CURRENT_UI_SCALE - 50);
        RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        // Gem totals are refreshed only for scales matching the active expansions, and only once
        // the scales GUI exists.
        for (int i = 0; i < Game.I.scalesHandler.GameplayScales.Count; i++)
        {
            ScaleDefinition scd = Game.I.scalesHandler.GameplayScales[i];
            if (!scd.MatchesExpansions)
            {
                continue;
            }

            if (Game.I.scalesHandlerGUI == null)
            {
                continue;
            }

            UIScaleBalance ui = Game.I.scalesHandlerGUI.GetUIScaleBalance(scd);

            if (ui != null)
            {
                ui.RefreshGemTotals(false);
            }
        }
    }

    /// <summary>
    /// Shows the class container of the type; nothing happens for a class with no container.
    /// </summary>
    public void CheckShownPopUp(ResourceType resType)
    {
        ResourceTrait cTrait = resType.GetClassTrait();
        if (!classPoolGUIs.ContainsKey(cTrait))
        {
            return;
        }

        var poolContainer = classPoolGUIs[cTrait];
        poolContainer.Show();
    }

    void HideAllPopUps()
    {
        foreach (var resCl in resourcePopUpsDict.Values)
        {
            resCl.Hide();
        }
    }

    public void HandleInResource(GameElementDefinition resType, int value)
    {
        UpdateContainer((ResourceType) resType, value);
    }

    /// <summary>
    /// Scale gems, unless SCALES_SHOWN_IN_POOL is set, log the whole value as produced and show the
    /// current amount on the lowering or rising icon. Other types go through CheckAgainstCap, and
    /// only the positive difference from the old amount is counted. For example, if current 8 plus
    /// 5 comes back as 10, then 2 is recorded.
    /// </summary>
    public void UpdateContainer(ResourceType type, int value)
    {
        if (type.IsScale && !SCALES_SHOWN_IN_POOL)
        {
            Game.I.statisticsHandler.Increment(StatisticType.N_RESOURCES_PRODUCED, type.UNIQUE_ENTITY_ID, value);
            var resAmount = Game.I.resourcesHandler.GetCurrentResourceValueForType(type, false);
            var scaleUi = Game.I.scalesHandlerGUI.GetUIScaleBalanceForGem(type);
            if (scaleUi == null)
            {
                Debug.LogError("NUll ui scale for gem "+type.name);
                return;
            }
            if (Game.I.scalesHandlerGUI.GetScaleDeltaForGem(type).Lowering)
            {
                scaleUi.defenseLoweringIconUI.SetNumber(resAmount);
                scaleUi.defenseLoweringIconUI.Pulse();
            }
            else
            {
                scaleUi.defenseRisingIconUI.SetNumber(resAmount);
                scaleUi.defenseRisingIconUI.Pulse();
            }
            return;
        }

        var popUp = resourcePopUpsDict.SafeGet(type);

        if (popUp == null)
        {
            Debug.LogError("Skipping update of null P for type " + type);
            return;
        }

        if (!popUp.IsShown())
        {
            popUp.Show();
        }

        var newValue = popUp.Current + value;

        newValue = Game.I.resourcesHandler.CheckAgainstCap(popUp.Current, value, popUp.ResourceType);
        var wastedResources = newValue - popUp.Current;

        if (wastedResources > 0)
        {
            Game.I.statisticsHandler.Increment(StatisticType.N_RESOURCES_PRODUCED, type.UNIQUE_ENTITY_ID, wastedResources);
        }

        // Max is raised first so the entry never holds more than its max.
        if (popUp.Max < newValue)
        {
            popUp.SetMax(newValue);
        }

        popUp.SetCurrent(newValue);
        popUp.Draw(false);

        // Any positive amount makes sure the class container is visible.
        if (popUp.Current > 0)
        {
            classPoolGUIs[type.GetClassTrait()].Show();
        }

        popUp.PulsePoolUI();
    }

    /// <summary>
    /// Cleared and refilled on each UpdateModificationsDueToBuilding call.
    /// </summary>
    HashSet<ResourceType> typesToRefresh_CACHE = new();
    public HashSet<ResourceType> PendingTypes { get { return pendingTypesToRefresh; } }
    /// <summary>
    /// The building argument only appears in the verbose log. Every building's and the map's
    /// modification caches are cleared before each building registers the types it affects. Those
    /// types are only queued here; LateUpdate applies them.
    /// </summary>
    public void UpdateModificationsDueToBuilding(Building b = null, bool commit = false)
    {
        if (VERBOSE_BUILDING_REFERSH)
        {
            Cat.Debug.LogError("A "+(commit?"COMMIT ":"FLAGGED ")+" UpdateModificationsDueToBuilding " + b?.name);
        }
        if (OPTIMIZE_BUILDING_REFERSH && !commit)
        {
            UpdateModsFlagged = true;
            return;
        }

        for (int b2 = 0; b2 < Game.I.buildingsHandler.currentBuildings.Count; b2++)
        {
            Game.I.buildingsHandler.currentBuildings[b2].ClearModificationCaches();
        }

        Game.I.mapController.ClearModificationCaches();

        var totalResourceTypesThisTurn = Game.I.resourcesHandler.ThisTurnTotalResources;
        if (CAP_SHARED_AMONG_RESOURCES)
        {
            ResourceCapUI.SetFactor(totalResourceTypesThisTurn, Game.I.resourcesHandler.CurrentResourceCap);
        }
        else
        {
            ResourceCapUI.SetNumber(Game.I.resourcesHandler.CurrentResourceCap);
        }

        typesToRefresh_CACHE.Clear();

        //PROD AND SPEND BUILDINGS
        var count = Game.I.buildingsHandler.currentBuildings.Count;
        for (var bId = 0; bId < count; bId++)
        {
            Game.I.buildingsHandler.currentBuildings[bId].RegisterPendingModifications(typesToRefresh_CACHE);
        }

        AddPendingModifiers(typesToRefresh_CACHE);
    }

    public void AddPendingModifiers(HashSet<ResourceType> typesToRefresh)
    {
        foreach (var t in typesToRefresh)
        {
            pendingTypesToRefresh.Add(t);
        }
    }

    /// <summary>
    /// Skipped while placing a building or during a tutorial. The parent focus group is looked up
    /// once, then cached in focusGroup.
    /// </summary>
    void UpdateFocusGroup()
    {
        if (Game.I.BuildingPlacementHandler.IsCurrentlyBuilding())
        {
            return;
        }
        if (Game.I.tutorialController.IsCurrentlyShowing())
        {
            return;
        }

        if (focusGroup.isNull)
        {
            focusGroup.Set(GetComponentInParent<SelectableFocusGroup>(true));
        }
        StaticInput.CheckFocusChange(GameInput.focusResources, focusGroup.reference);
    }

    private HashSet<ResourceType> pendingTypesToRefresh = new HashSet<ResourceType>();

    /// <summary>
    /// Runs when types are pending or the food refresh flag is set. Food-spending types are always
    /// added, because food costs are not registered per building. The set is cleared after use, so
    /// each change is applied once.
    /// </summary>
    void LateUpdate()
    {
        if (!Game.I.GameIsStarted())
        {
            return;
        }
        
        UpdateFocusGroup();

        if (pendingTypesToRefresh.Count <= 0 && !Game.I.buildingsHandler.justRefreshedFood)
        {
            return;
        }

        Game.I.buildingsHandler.justRefreshedFood = false;

        pendingTypesToRefresh.UnionWith(Game.I.buildingsHandler.SpendingFood.Keys);

        RefreshModifiers(pendingTypesToRefresh);
        pendingTypesToRefresh.Clear();
    }

    /// <summary>
    /// Returns early until the game is ready and InitialiseCO has created the dictionary, so an
    /// options change during loading does nothing here.
    /// </summary>
    public void RefreshAllModifiersPostSetting()
    {
        if (!Game.Ready)
        {
            return;
        }

        if (resourcePopUpsDict is null)
        {
            return;
        }
        foreach (var r in Game.I.resourcesHandler.GetAllResourceTypes())
        {
            if (r.isInternal || r.IsInformational)
            {
                continue;
            }

            if (resourcePopUpsDict.TryGetValue(r, out var pop))
            {
                pop.RefreshTotalMod(true);
            }
        }
    }

    /// <summary>
    /// The shared gem-total flag and gem cache are set and cleared around the whole pass. Gain and
    /// cost are stored before RefreshTotalMod, which reads both. The pass ends with a
    /// visibility-only refresh, so entries whose modifiers became non-zero appear without their
    /// data being reset.
    /// </summary>
    public void RefreshModifiers(HashSet<ResourceType> typesToRefresh)
    {
        UIScaleBalance.SHARED_REFRESH_GEM_TOTALS = true;
        ScalesHandler.GetTotGemValue_cache.Clear();
        if (DConfig.I.uiRefreshVerbose)
        {
            Debug.Log("[UI] RefreshModifiers N" + typesToRefresh.Count);
        }

        foreach (ResourceType t in typesToRefresh)
        {
            if (t.isInternal || t.IsInformational)
            {
                continue;
            }

            if (resourcePopUpsDict.TryGetValue(t, out var pop))
            {
                pop.SetNextTurnGain(resourcesHandler.GetNextTurnGain(t));
                pop.SetThisTurnCost(resourcesHandler.GetThisTurnCost(t));
                pop.RefreshTotalMod(false);
            }
        }

        if (typesToRefresh.Contains(Game.I.resourcesHandler.scienceResourceType))
        {
            Game.I.researchBarGUI.modUI.SetValue((int)resourcesHandler.GetNextTurnGain((Game.I.resourcesHandler.scienceResourceType)));
        }

        RefreshScaleModifiers();

        foreach (var p in classPoolGUIs.Values)
        {
            p.UpdateTotals();
        }

        Game.I.resourcesPoolGui.RefreshShownKnownPopUps(true);
        UIScaleBalance.SHARED_REFRESH_GEM_TOTALS = false;
    }

    /// <summary>
    /// The lower gem's next-turn gain goes to the defense widget and the rise gem's gain to the
    /// attack widget.
    /// </summary>
    public void RefreshScaleModifiers()
    {
        for (int i = 0; i < Game.I.scalesHandler.GameplayScales.Count; i++)
        {
            ScaleDefinition sd = Game.I.scalesHandler.GameplayScales[i];
            float mDef = resourcesHandler.GetNextTurnGain(sd.lowerGem);
            Game.I.scalesHandlerGUI.GetUIScaleBalance(sd).poolModDefenseUI.SetValue(mDef);
            float mAtt = resourcesHandler.GetNextTurnGain(sd.riseGem);
            Game.I.scalesHandlerGUI.GetUIScaleBalance(sd).poolModAttackUI.SetValue(mAtt);
        }

        Game.I.scalesHandlerGUI.RefreshThreatValues(false, false);
    }

    /// <summary>
    /// Zeroes both modifiers on every pool entry and recomputes each border, so it shows no net
    /// change.
    /// </summary>
    public void ResetVisibleModifiers()
    {
        var popUps = Game.I.resourcesHandler.GetAllResourceTypes();

        for (var i = 0; i < popUps.Count; i++)
        {
            var resPopUp = popUps[i];
            if (resPopUp.isInternal || resPopUp.IsInformational)
            {
                continue;
            }

            if (resourcePopUpsDict.TryGetValue(resPopUp, out var pop))
            {
                pop.SetNextTurnGain(0);
                pop.SetThisTurnCost(0);
                pop.RefreshTotalMod(false);
            }
        }
    }

    public void RefreshAllModifiers()
    {
    }

    /// <summary>
    /// Returns null for types without a pool entry; callers below null-check it.
    /// </summary>
    public ResourcePopUpPool GetPopUpForType(ResourceType _type)
    {
        if (!resourcePopUpsDict.ContainsKey(_type))
        {
            return null;
        }

        return resourcePopUpsDict.SafeGet(_type);
    }

    /// <summary>
    /// Falls back to the world transform, so callers always get a usable transform.
    /// </summary>
    public Transform GetPopUpTransformForType(ResourceType type)
    {
        var pop = GetPopUpForType(type);
        if (pop == null)
        {
            Debug.LogError("CANNOT GET RESOURCE POP UP FOR TYPE " + type);
            return Game.I.WorldTransform;
        }

        return pop.IconTransform;
    }

    /// <summary>
    /// Types without a pool entry are skipped without error.
    /// </summary>
    public void PulseError(List<Resource> resources)
    {
        foreach (var resVal in resources)
        {
            PulseError(resVal);
        }
    }

    public void PulseError(Resource res)
    {
        var pop = GetPopUpForType(res.type);
        if (pop != null)
        {
            pop.PulseError();
        }
    }

    public void PulseError(ResourceType res)
    {
        var pop = GetPopUpForType(res);
        if (pop != null)
        {
            pop.PulseError();
        }
    }

    public void PulseErrorPipoResource()
    {
        PulseError(resourcesHandler.pipResourceType);
    }

    public void PulseCorrect(Resource res)
    {
        var pop = GetPopUpForType(res.type);
        if (pop != null)
        {
            pop.PulseCorrect();
        }
    }

    /// <summary>
    /// These three set a colour state that stays until another ColorCorrect, ColorError or
    /// ColorReset call changes it.
    /// </summary>
    public void ColorCorrect(Resource res)
    {
        var pop = GetPopUpForType(res.type);
        if (pop != null)
        {
            pop.SetColorState(ColorState.Good);
        }
    }

    public void ColorError(Resource res)
    {
        var pop = GetPopUpForType(res.type);
        if (pop != null)
        {
            pop.SetColorState(ColorState.Bad);
        }
    }

    public void ColorReset(Resource res)
    {
        var pop = GetPopUpForType(res.type);
        if (pop != null)
        {
            pop.SetColorState(ColorState.Default);
        }
    }
    
    bool areResourceUIsOpen = true;

    public void HandleOpenResourceClass(ResourceTrait classTrait)
    {
        StartCoroutine(HandleOpenResourceClassCO(classTrait));
    }

    /// <summary>
    /// Finishes in the same frame; it enlarges every container whose class trait matches.
    /// </summary>
    IEnumerator HandleOpenResourceClassCO(ResourceTrait classTrait)
    {
        if (!areResourceUIsOpen)
        {
            areResourceUIsOpen = true;
        }

        foreach (var cPool in classPoolGUIs.Values)
        {
            if (cPool.ClassTrait == classTrait)
            {
                cPool.Enlarge(true);
            }
        }
        yield break;
    }

    /// <summary>
    /// Uses the dictionary indexer, so a class trait with no container throws instead of being
    /// ignored.
    /// </summary>
    public void HandleCloseResourceClass(ResourceTrait classTrait)
    {
        areResourceUIsOpen = false;
        classPoolGUIs[classTrait].Enlarge(false);
    }


    public RectTransform backPanelUI;
    /// <summary>
    /// Found on first use by UpdateFocusGroup from the parent hierarchy, inactive objects included.
    /// </summary>
    private Ref<SelectableFocusGroup> focusGroup;
}
