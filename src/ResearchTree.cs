/*
 * Builds and drives a research tree panel in which each tab is a section, each research tier is a
 * row of tier pivots, and each building container is an instance card joined to its prerequisites
 * by arrows. Initialise creates one section per tab button. CreateAllResearchInstancesCO then
 * spreads the creation of tier pivots and instances over several frames; when deferral is on,
 * BackgroundTasksLoadingCO creates the instances instead. ShowTree calls ReorderInstances, which
 * on its first run lays instances into fixed slots, records them in allTiersTransformLists and
 * fills prerequisiteLinks. CreateAllConnections reads both of these when it builds a section's
 * arrows. UpdateInstances recomputes every instance's state first and then colours and shows the
 * arrows from those states, so instances must be updated before connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cat;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// Uses the MessagePanel base for opening and closing: Initialise ends by calling base.Initialise,
/// and CloseMessage wraps the base version.
/// </summary>
public class ResearchTree : MessagePanel
{
    /// <summary>
    /// Instances for each researchable building definition.
    /// </summary>
    private Dictionary<BuildingResearchContainer, ResearchTreeInstance_Tree> allInstances;

    /// <summary>
    /// Stored by Initialise and used for every query about tiers, unlocking, knowledge and the
    /// current research.
    /// </summary>
    private ResearchHandler researchHandler;

    /// <summary>
    /// The index in this list is the section index that containers store in SectionIndex and that
    /// the tab buttons store in tabGroupIndex. Initialise fills it from existing child sections
    /// first and clones sectionPrefab for any extra tabs.
    /// </summary>
    private List<ResearchTreeSection> rtSections;

    [Header("Prefabs")]
    public GameObject instanceEmptyPrefab;

    /// <summary>
    /// Cloned once per container by CreateInstance, and must carry a ResearchTreeInstance_Tree
    /// component.
    /// </summary>
    public GameObject instancePrefab;
    /// <summary>
    /// Cloned once per tier for each section that still has definitions at or above that tier. Each
    /// clone must carry a ResearchTierPivot component.
    /// </summary>
    public GameObject tierPivotPrefab;
    public ResearchTreeSection sectionPrefab;
    public Transform sectionsPivot;

    public Sprite spriteDiscovered;
    public Sprite spriteReachable;
    public Sprite spriteResearching;
    public Sprite spriteUndiscovered;
    public Sprite borderDiscovered;
    public Sprite borderReachable;
    public Sprite borderResearching;
    public Sprite borderUndiscovered;
    public Sprite unknownSprite;

    /// <summary>
    /// Shown with the handler's overflowPoints only while that value is above zero, and hidden
    /// otherwise.
    /// </summary>
    public ValuedIconUI overflowPointsUI;

    public bool Created;

    /// <summary>
    /// Stays false until the first ShowTree call that finds no running research and no pending
    /// completion. That call schedules the first tab instead of opening a section directly.
    /// </summary>
    private bool loaded;

    /// <summary>
    /// The arrows leaving from each building definition.
    /// </summary>
    private readonly Dictionary<BuildingResearchContainer, List<Arrow>> arrowsFromDefDict =
        new Dictionary<BuildingResearchContainer, List<Arrow>>();

    /// <summary>
    /// The arrows arriving to each building definition.
    /// </summary>
    private readonly Dictionary<BuildingResearchContainer, List<Arrow>> arrowsToDefDict =
        new Dictionary<BuildingResearchContainer, List<Arrow>>();

    /// <summary>
    /// Unique from/to container pairs, with one entry per pair no matter how many definitions share
    /// them. ReorderInstances rebuilds the list only while it is empty, and Clear empties it.
    /// </summary>
    private readonly List<PrerequisiteLink> prerequisiteLinks = new List<PrerequisiteLink>();

    /// <summary>
    /// Arrows that point at the focused instance. UpdateAllConnections moves each one to the end of
    /// its siblings so it draws over the others, then empties the list.
    /// </summary>
    private readonly List<Arrow> arrowsToReposition = new List<Arrow>();

    /// <summary>
    /// When true, arrows into HIDDEN instances are hidden. When false, they stay visible in
    /// HiddenArrowColor.
    /// </summary>
    public static bool HIDE_ARROWS_TO_HIDDEN_TIERS = false;

    /// <summary>
    /// Any value below 1 means no limit. Otherwise, tiers whose index is above this value are
    /// skipped both when building and when reordering.
    /// </summary>
    public static int STOP_AT_TIER = 0;
    /// <summary>
    /// Each section gets twice this many slots per tier. With 7 there are 14 slots, so a valid
    /// ResearchSectionTierIndex runs from 0 to 13.
    /// </summary>
    public static int MAX_INSTANCES_PER_TIER = 7;

    /// <summary>
    /// Local offset of an upgrade instance from the instance it upgrades. A base instance at (100,
    /// -40) puts its upgrade at (116, -56).
    /// </summary>
    public static Vector3 UpgradedBuildingOffset = new Vector3(16, -16, 0);
    /// <summary>
    /// Half of this value is the vertical distance from an instance's centre to where an arrow
    /// starts or ends.
    /// </summary>
    public int rtiSize = 80;

    /// <summary>
    /// Added to an arrow's start offset when the source instance is not discovered.
    /// </summary>
    public int researchPointsOffsetY = 12;
    /// <summary>
    /// Extra gap added to both the start and end offsets of every arrow.
    /// </summary>
    public int separateArrowOffset = 2;
    /// <summary>
    /// Added only to the end offset, on top of half the instance size.
    /// </summary>
    public int arrowDimensionY = 10;
    /// <summary>
    /// When true, CreateAllResearchInstancesCO only queues containers in DeferredCreations, and
    /// BackgroundTasksLoadingCO builds them later.
    /// </summary>
    public static bool DEFER_RESEARCH_INSTANCES_LOADING = false;
    /// <summary>
    /// When true, GetResourceRequirementSet neither reads nor writes cached_sets, so every call
    /// recomputes its list.
    /// </summary>
    public static bool KEEP_UPDATING = false;

    public static bool VALIDATE_TREE
    {
        // Tree validation runs only inside the Unity editor.
        get { return Application.isEditor; }
    }

    /// <summary>
    /// Arrow colour for any state not covered by locked, researching/discovered or reachable.
    /// </summary>
    public Color BaseArrowColor = ColorHelper.Atlantis;
    public Color ReachableArrowColor = ColorHelper.Atlantis;
    public Color LockedArrowColor = ColorHelper.Atlantis;
    /// <summary>
    /// Used both for arrows into researching or discovered instances and for arrows into the
    /// focused instance.
    /// </summary>
    public Color ToArrowColor = ColorHelper.Christi;
    public Color UpgradeArrowColor = ColorHelper.GoldenFizz;
    public Color HiddenArrowColor = ColorHelper.Atlantis;

    /// <summary>
    /// List of all tier transform lists (with the same tier index)
    /// </summary>
    private Dictionary<int, List<Transform>> allTiersTransformLists =
        new Dictionary<int, List<Transform>>();

    /// <summary>
    /// Pairs of tier pivot and container still waiting for creation. BackgroundTasksLoadingCO
    /// empties this list after it has created them all.
    /// </summary>
    public List<DeferredCreation> DeferredCreations = new List<DeferredCreation>();

    /// <summary>
    /// Requirement lists keyed by tier counter and section. A cached list is the same object that
    /// is handed to the tier pivot and to prevSets.
    /// </summary>
    private Dictionary<Pair<int, ResearchTreeSection>, List<GameElementDefinition>> cached_sets =
        new Dictionary<Pair<int, ResearchTreeSection>, List<GameElementDefinition>>();

    /// <summary>
    /// Builds a new list of the current instances on every call.
    /// </summary>
    public List<ResearchTreeInstance_Tree> RTInstances
    {
        get { return allInstances.Values.ToList(); }
    }

    /// <summary>
    /// Scans instances in order and returns the first one whose container holds bDef. If none
    /// matches, the default KeyValuePair makes the result null.
    /// </summary>
    public ResearchTreeInstance_Tree GetRTIForBuildingDef(BuildingDefinition bDef)
    {
        KeyValuePair<BuildingResearchContainer, ResearchTreeInstance_Tree> targetKvp = new KeyValuePair
            <BuildingResearchContainer, ResearchTreeInstance_Tree>();

        foreach (KeyValuePair<BuildingResearchContainer, ResearchTreeInstance_Tree> kvp in allInstances)
        {
            if (kvp.Value.Container.GetAllDefinitions().Contains(bDef))
            {
                targetKvp = kvp;
                break;
            }
        }

        return targetKvp.Value;
    }

    /// <summary>
    /// Tabs are initialised first because the number of tab buttons decides how many sections must
    /// exist. Sections already present as children are reused in order, and clones are added only
    /// for tabs beyond them. allInstances is created here, so every other method needs Initialise
    /// to have run first.
    /// </summary>
    public void Initialise(ResearchHandler researchHandler)
    {
        InitSectionTabs();

        // Build default sections
        rtSections = GetComponentsInChildren<ResearchTreeSection>(true).ToList();
        for (int i = 0; i < sectionsTabGroup.buttons.Count; i++)
        {
            ResearchTreeSection newSection = null;

            if (i < rtSections.Count)
            {
                newSection = rtSections[i];
            }
            else
            {
                newSection = sectionPrefab.Clone(sectionsPivot);
                rtSections.Add(newSection);
            }

            newSection.SetActive(true);

            // Fill almost everything out
            newSection.GetComponent<RectTransform>().offsetMin = Vector2.zero;
            newSection.GetComponent<RectTransform>().offsetMax = Vector2.zero;

            newSection.name = string.Format("ResearchTreeSection_Instance_{0}", i);
        }

        // Runs over every section in the list, which includes any child sections beyond the tab
        // count.
        for (int i = 0; i < rtSections.Count; i++)
        {
            rtSections[i].Initialise(researchHandler);
        }

        this.researchHandler = researchHandler;
        allInstances = new Dictionary<BuildingResearchContainer, ResearchTreeInstance_Tree>();
        base.Initialise();
    }

    /// <summary>
    /// Resets everything built from the tree, so that a later creation and first ShowTree run start
    /// from scratch. Resetting _hasReorderedInstances lets the next ReorderInstances rebuild the
    /// slot layout.
    /// </summary>
    public void Clear()
    {
        latestCompletedBuilding = null;

        foreach (ResearchTreeInstance_Tree rti in allInstances.Values)
        {
            Destroy(rti.gameObject);
        }

        allInstances.Clear();

        currentFocusedRti = null;

        for (int i = 0; i < rtSections.Count; i++)
        {
            rtSections[i].Clear();
        }

        arrowsFromDefDict.Clear();

        arrowsToDefDict.Clear();

        prerequisiteLinks.Clear();

        arrowsToReposition.Clear();

        allTiersTransformLists.Clear();

        _hasReorderedInstances = false;
    }

    /// <summary>
    /// Creates each queued instance. It yields a frame whenever the map controller's frame check
    /// with 5 reports true, so the work is spread over several frames.
    /// </summary>
    public System.Collections.IEnumerator BackgroundTasksLoadingCO()
    {
        foreach (DeferredCreation dc in DeferredCreations)
        {
            CreateInstance(dc.TierPivotGO, dc.Container);

            if (Game.I.mapController.CheckFrameElapsed(5f))
            {
                yield return null;
            }
        }

        DeferredCreations.Clear();
    }

    /// <summary>
    /// Walks the tiers in order, and within each tier every section, creating one pivot per pair. A
    /// section is skipped once nothing at or above the tier belongs to it. Because "nothing at or
    /// above" stays true for every later tier, each section gets pivots for an unbroken run of
    /// tiers starting from 0. This keeps GetTierPivot(tierIndex - 1) valid. For a section with
    /// definitions only in tiers 0 and 2: tier 0 is active, tier 1 is created but inactive, tier 2
    /// is active, and nothing is created for tier 3 and beyond.
    /// </summary>
    public System.Collections.IEnumerator CreateAllResearchInstancesCO()
    {
        Created = false;

        if (VALIDATE_TREE)
        {
            ValidateTree();
        }

        // Counts only the tiers that pass the STOP_AT_TIER filter. It is this counter, not
        // researchTier.index, that names pivots and is passed to GetTier.
        int tierIndex = 0;
        Dictionary<ResearchTreeSection, List<GameElementDefinition>> prevSets =
            new Dictionary<ResearchTreeSection, List<GameElementDefinition>>();

        {
            List<ResearchTier> allTiers = researchHandler.GetAllTiers().ToList();

            for (int iTier = 0; iTier < allTiers.Count; iTier++)
            {
                ResearchTier researchTier = allTiers[iTier];

                if (STOP_AT_TIER < 1 || researchTier.index <= STOP_AT_TIER)
                {
                    for (int rtSectionIndex = 0; rtSectionIndex < rtSections.Count; rtSectionIndex++)
                    {
                        ResearchTreeSection rtSection = rtSections[rtSectionIndex];

                        bool hasSomethingOfSubsectionAtOrAboveTier = false;
                        // Stops at the first tier at or above this one that has any definition of
                        // this section.
                        foreach (ResearchTier tier in allTiers.Where(x => x.index >= researchTier.index))
                        {
                            int nInTier = 0;
                            foreach (BuildingDefinition def in tier.GetAllPossibleDefinitions())
                            {
                                if (def.ResearchSectionIndex == rtSectionIndex) nInTier++;
                            }

                            if (nInTier == 0) continue;

                            hasSomethingOfSubsectionAtOrAboveTier = true;
                            break;
                        }

                        if (!hasSomethingOfSubsectionAtOrAboveTier)
                        {
                            continue;
                        }

                        // Also satisfied by any earlier tier of the section. Activation below
                        // needs this and the at-tier check together.
                        bool hasSomethingOfSubsectionAtOrBelowTier = false;
                        foreach (ResearchTier tier in allTiers.Where(x => x.index <= researchTier.index))
                        {
                            int nInTier = 0;
                            foreach (BuildingDefinition def in tier.GetAllPossibleDefinitions())
                            {
                                if (def.ResearchSectionIndex == rtSectionIndex) nInTier++;
                            }

                            if (nInTier == 0) continue;

                            hasSomethingOfSubsectionAtOrBelowTier = true;
                            break;
                        }

                        bool hasSomethingOfSubSectionAtTier = false;
                        foreach (ResearchTier tier in allTiers.Where(x => x.index == researchTier.index))
                        {
                            int nInTier = 0;
                            foreach (BuildingDefinition def in tier.GetAllPossibleDefinitions())
                            {
                                if (def.ResearchSectionIndex == rtSectionIndex) nInTier++;
                            }

                            if (nInTier == 0) continue;

                            hasSomethingOfSubSectionAtTier = true;
                            break;
                        }

                        // The pivot is created even for tiers where the section has nothing, so
                        // that pivot indices stay aligned with tierIndex across sections.
                        GameObject tierPivotGO = tierPivotPrefab.Clone();
                        Transform tierPivotTr = tierPivotGO.transform;
                        tierPivotTr.SetParent(rtSection.instancesAnchorTr);
                        tierPivotTr.SetLocalZ(0);
                        tierPivotTr.localScale = Vector3.one;
                        // Active only when the section has a definition in this exact tier.
                        // Inactive pivots make GetResourceRequirementSet carry their requirements
                        // into the next tier.
                        tierPivotGO.SetActiveFast(hasSomethingOfSubsectionAtOrBelowTier &&
                                                  hasSomethingOfSubSectionAtTier);
                        tierPivotGO.name = string.Format("TierPivot {0}", tierIndex);

                        rtSection.AddTier(tierPivotGO);

                        // Yields a frame when the map controller's frame check with 2 reports
                        // true.
                        if (Game.I.mapController.CheckFrameElapsed(2f))
                        {
                            yield return null;
                        }

                        var allContainers = researchTier.GetAllContainers(false);

                        foreach (BuildingResearchContainer container in allContainers)
                        {
                            // Containers of other sections get their instances from their own
                            // section's pass.
                            if (container.SectionIndex != rtSectionIndex) continue;

                            if (!DEFER_RESEARCH_INSTANCES_LOADING)
                            {
                                CreateInstance(tierPivotGO, container);

                                if (Game.I.mapController.CheckFrameElapsed(5f))
                                {
                                    yield return null;
                                }
                            }
                            else
                            {
                                DeferredCreations.Add(new DeferredCreation()
                                {
                                    Container = container,
                                    TierPivotGO = tierPivotGO
                                });
                            }
                        }

                        // Tints the pivot background with the tier colour and fills its unlock
                        // cover with the requirement set.
                        ResearchTierPivot pivot = tierPivotGO.GetComponent<ResearchTierPivot>();
                        pivot.backImageUI.enabled = true;
                        pivot.backImageUI.color = researchTier.bgColor;

                        // prevSets holds the requirement list of the previous tier for each
                        // section. The first tier of a section starts from an empty list.
                        List<GameElementDefinition> prevSet;
                        if (!prevSets.TryGetValue(rtSection, out prevSet))
                        {
                            prevSet = new List<GameElementDefinition>();
                        }

                        List<GameElementDefinition> resourceRequirementSet =
                            GetResourceRequirementSet(tierIndex, rtSection, prevSet);
                        pivot.UnlockCover.AssignList(resourceRequirementSet);
                        prevSets[rtSection] = resourceRequirementSet;

                        // set bg heights
                        // not the prettiest, but whatevs

                        if (tierIndex > 0)
                        {
                            // Sets the top offset of the previous tier's main background to 0.
                            ResearchTierPivot bottomPivot =
                                rtSection.GetTierPivot(tierIndex - 1).GetComponent<ResearchTierPivot>();

                            bottomPivot.bgMainUI.rectTransform.offsetMax =
                                new Vector2(bottomPivot.bgMainUI.rectTransform.offsetMax.x, 0);
                        }
                    }

                    tierIndex++;
                }
            }

            // Each section's content height is 120 per tier, so a section with 5 tier pivots gets
            // a height of 600.
            for (int i = 0; i < rtSections.Count; i++)
            {
                ResearchTreeSection rts = rtSections[i];
                int instanceSize = 120;
                rts.contentRectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                                                            rts.NTiers * instanceSize);
            }
        }

        // Refreshes every instance's state once, after all instances have been created directly.
        UpdateInstances();
    }

    /// <summary>
    /// Calls Initialise on the new instance before AssignContainer. It parents with world position
    /// kept, then resets z and scale so the parent's transform does not distort the card. A second
    /// call for the same container replaces the entry in allInstances.
    /// </summary>
    private void CreateInstance(GameObject tierPivotGo, BuildingResearchContainer container)
    {
        if (DataLoader.VERBOSE) Debug.Log("[Loading] Create RT instance for " + container);

        // The prefab is made active before cloning, so every clone is copied from an active
        // template.
        instancePrefab.SetActiveFast(true);
        GameObject rtiGo = instancePrefab.Clone();
        rtiGo.name = string.Format("RTI_{0}", container);
        ResearchTreeInstance_Tree rti = rtiGo.GetComponent<ResearchTreeInstance_Tree>();
        rti.Initialise(this);
        rti.AssignContainer(container);

        rtiGo.SetActiveFast(true);

        Transform rtTr = rtiGo.transform;
        rtTr.SetParent(tierPivotGo.transform, true);
        rtTr.SetLocalZ(0);
        rtTr.localScale = Vector3.one;

        rti.RefreshSize();
        allInstances[container] = rti;
    }

    /// <summary>
    /// Returns the cached list for this tier and section unless KEEP_UPDATING is set. Otherwise it
    /// builds one: the previous tier's set when that pivot is inactive, then the tier's resources,
    /// then the handler's orResourceType marker followed by the alternative resources, then the
    /// subtypes and definitions. Distinct keeps the first copy of each item. For prevSet [A],
    /// resources [A, B] and alternatives [C], the result is [A, B, or, C].
    /// </summary>
    public List<GameElementDefinition> GetResourceRequirementSet(int tierIndex,
                                                                 ResearchTreeSection rtSection,
                                                                 List<GameElementDefinition> prevSet)
    {
        if (!KEEP_UPDATING)
        {
            Pair<int, ResearchTreeSection> p = new Pair<int, ResearchTreeSection>()
            {
                Item1 = tierIndex,
                Item2 = rtSection
            };

            if (cached_sets.TryGetValue(p, out var found))
            {
                return found;
            }
        }

        // Looks the tier up by the filtered counter passed in, not by its own index.
        var researchTier = researchHandler.GetTier(tierIndex);
        List<GameElementDefinition> list = new List<GameElementDefinition>();

        // Needs this section to already have a pivot at tierIndex - 1, which the creation order
        // guarantees.
        if (tierIndex > 0 && !rtSection.GetTierPivot(tierIndex - 1).activeSelf)
        {
            list.AddRange(prevSet);
        }

        list.AddRange(researchTier.ResourcesToUnlockTier);

        // The marker is added only when alternatives exist, so a tier with no alternatives has no
        // marker.
        if (researchTier.ResourcesToUnlockTier_Other.Count > 0)
        {
            list.Add(Game.I.resourcesHandler.orResourceType);
            list.AddRange(researchTier.ResourcesToUnlockTier_Other);
        }


        list.AddRange(researchTier.BuildingSubTypesToUnlockTier);

        list.AddRange(researchTier.BuildingDefsToUnlockTier);

        list = list.Distinct().ToList();

        if (!KEEP_UPDATING)
        {
            Pair<int, ResearchTreeSection> p = new Pair<int, ResearchTreeSection>()
            {
                Item1 = tierIndex,
                Item2 = rtSection
            };

            cached_sets.Add(p, list);
        }


        return list;
    }


    /// <summary>
    /// Returns true when every resource in thisTier is also in prevTier. An empty thisTier gives
    /// true.
    /// </summary>
    private bool BuildResourcesMatch(HashSet<ResourceType> thisTier, HashSet<ResourceType> prevTier)
    {
        foreach (ResourceType rt in thisTier)
        {
            if (!prevTier.Contains(rt)) return false;
        }

        return true;
    }

    /// <summary>
    /// Creates a placeholder slot under the given tier pivot, parented and reset the same way as
    /// real instances.
    /// </summary>
    private GameObject InstantiateEmpty(GameObject tierPivotGO)
    {
        GameObject rtiGo = instanceEmptyPrefab.Clone();
        rtiGo.name = "RTI_EMPTY";
        rtiGo.transform.SetParent(tierPivotGO.transform, true);
        rtiGo.transform.SetLocalZ(0);
        rtiGo.transform.localScale = Vector3.one;

        return rtiGo;
    }

    /// <summary>
    /// Only warns, and only when researchTreeVerbose is set. A null prerequisite is reported and
    /// skipped. A prerequisite whose tier is not strictly lower than its dependant's is reported.
    /// </summary>
    private void ValidateTree()
    {
        foreach (BuildingDefinition bDef in researchHandler.GetAllBuildingDefinitionInTiers())
        {
            List<BuildingDefinition> prerequi = bDef.GetAllPrerequisites();
            for (int i = 0; i < prerequi.Count; i++)
            {
                BuildingDefinition req = prerequi[i];
                if (req == null)
                {
                    if (DConfig.I.researchTreeVerbose)
                    {
                        Debug.LogWarning("ValidateTree: Prerequisite for " + bDef.name + " is NULL!");
                    }

                    continue;
                }

                if (req.tierIndex >= bDef.tierIndex)
                {
                    if (DConfig.I.researchTreeVerbose)
                    {
                        Debug.LogWarning("ValidateTree: Prerequisite " + req.name + " for " + bDef.name +
                                         " IS NOT AT A LOWER TIER!");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Guards the one-time slot layout in ReorderInstances. Clear resets it.
    /// </summary>
    private bool _hasReorderedInstances = false;

    /// <summary>
    /// Every call refreshes instance positions, but only the first call after creation or Clear
    /// builds the slot layout. For each tier, each section gets a row of placeholder slots. Each
    /// instance replaces the placeholder at its ResearchSectionTierIndex, and placeholders directly
    /// after an instance are removed. The row is then recorded in allTiersTransformLists[tier
    /// index]. Sections with no containers add the same number of null entries. This keeps every
    /// section's block the same width, so instance slotIndex values can be compared across tiers.
    /// </summary>
    private void ReorderInstances()
    {
        foreach (ResearchTreeInstance_Tree rti in allInstances.Values)
        {
            rti.RefreshInstancePosition();
        }

        if (_hasReorderedInstances)
        {
            return;
        }

        _hasReorderedInstances = true;

        foreach (ResearchTier researchableTier in researchHandler.GetAllTiers())
        {
            if (STOP_AT_TIER < 1 || researchableTier.index <= STOP_AT_TIER)
            {
                List<BuildingResearchContainer> allContainers = researchableTier.GetAllContainers(false);
                allTiersTransformLists[researchableTier.index] = new List<Transform>();

                // With the default of 7, each section block in a tier is 14 entries long.
                int n_of_slots = MAX_INSTANCES_PER_TIER * 2;

                for (int rtSectionIndex = 0; rtSectionIndex < rtSections.Count; rtSectionIndex++)
                {
                    int _sectionIndex = rtSectionIndex;
                    List<BuildingResearchContainer> containersOfSection =
                        allContainers.LWhere(x => x.SectionIndex == _sectionIndex);

                    if (containersOfSection.Count == 0)
                    {
                        for (int i = 0; i < n_of_slots; i++)
                        {
                            allTiersTransformLists[researchableTier.index].Add(null);
                        }

                        continue;
                    }

                    List<Component> instanceSlotList = new List<Component>();
                    // The pivot for this tier and section, found as the parent of the section's
                    // first instance.
                    GameObject tierSectionPivotGO =
                        allInstances[containersOfSection[0]].transform.parent.gameObject;

                    for (int i = 0; i < n_of_slots; i++)
                    {
                        ResearchTreeInstance_Empty empty =
                            InstantiateEmpty(tierSectionPivotGO).GetComponent<ResearchTreeInstance_Empty>();

                        instanceSlotList.Add(empty);
                    }

                    for (int i = 0; i < containersOfSection.Count; i++)
                    {
                        BuildingResearchContainer container = containersOfSection[i];
                        ResearchTreeInstance_Tree rti = allInstances[container];
                        // The slot comes from the first definition only. An out-of-range slot or a
                        // slot that is already taken is logged, and the instance is left where it
                        // is.
                        int tierSlotCount = container.GetFirstDefinition().ResearchSectionTierIndex;

                        if (tierSlotCount < 0 || tierSlotCount >= instanceSlotList.Count)
                        {
                            Debug.LogError(string.Format("Error with instance {0} with slot index {1}",
                                                         container, tierSlotCount));
                            continue;
                        }

                        Component c = instanceSlotList[tierSlotCount];

                        if (c is ResearchTreeInstance_Tree)
                        {
                            Debug.LogError(string.Format(
                                               "ALREADY PLACED AT SLOT! CHECK {0} AND {1}",
                                               container, (c as ResearchTreeInstance_Tree).Container
                                              ));
                            continue;
                        }

                        Destroy(c.gameObject);
                        instanceSlotList[tierSlotCount] = rti;
                    }

                    // Walks backwards and destroys any placeholder that directly follows a placed
                    // instance. Slot 0 has no predecessor, so it is skipped. Unity destroys
                    // objects at the end of the frame, so these entries are still reordered and
                    // recorded below. After that they compare equal to null in the slot lookups.
                    for (int i = instanceSlotList.Count - 1; i >= 0; i--)
                    {
                        if (i == 0)
                            continue;

                        if (instanceSlotList[i - 1] is ResearchTreeInstance_Tree &&
                            instanceSlotList[i] is ResearchTreeInstance_Empty)
                        {
                            Destroy(instanceSlotList[i].gameObject);
                        }
                    }

                    // Sibling order is set to slot order, so the layout follows the slot list.
                    for (int i = 0; i < instanceSlotList.Count; i++)
                    {
                        Component c = instanceSlotList[i];
                        c.transform.SetParent(c.transform.parent); //don't know why this is needed
                        c.transform.SetAsLastSibling();
                        c.transform.localScale = Vector3.one;

                        ResearchTreeInstance_Tree rti = c as ResearchTreeInstance_Tree;
                        if (rti != null)
                        {
                            rti.RefreshSize();
                            // Taken before the add, so slotIndex equals the entry's position in
                            // this tier's list. With 14 slots per block, slot 3 of section 1 gets
                            // slotIndex 17.
                            rti.slotIndex = allTiersTransformLists[researchableTier.index].Count;
                        }

                        allTiersTransformLists[researchableTier.index].Add(c.transform);
                    }

                    // Because the child index may be changed
                    for (int i = 0; i < containersOfSection.Count; i++)
                    {
                        // Keeps each upgrade instance right after its base in sibling order,
                        // offset by UpgradedBuildingOffset.
                        BuildingResearchContainer container = containersOfSection[i];
                        ResearchTreeInstance_Tree rti = allInstances[container];
                        ResearchTreeInstance_Tree upgradedInstance = rti.UpgradeInstance;
                        if (upgradedInstance)
                        {
                            upgradedInstance.transform.SetParent(rti.transform.parent);
                            upgradedInstance.transform.SetSiblingIndex(rti.transform.GetSiblingIndex() + 1);
                            upgradedInstance.transform.localScale = Vector3.one;
                            upgradedInstance.transform.localPosition =
                                rti.transform.localPosition + UpgradedBuildingOffset;
                        }
                    }
                }
            }
        }

        // Links are built once for every tier, whatever STOP_AT_TIER says. Clear empties them so
        // they are rebuilt later.
        if (prerequisiteLinks.Count == 0)
        {
            //Rebuild prerequisite links
            foreach (ResearchTier tier in researchHandler.GetAllTiers())
            {
                foreach (BuildingResearchContainer container in tier.GetAllContainers(false))
                {
                    //Add all prerequisite containers arrows
                    RebuildPrerequisiteContainers(container);
                }
            }
        }
    }

    /// <summary>
    /// Adds a link for each prerequisite of each definition in the container. Each prerequisite is
    /// mapped to its container through the research randomizer, and prerequisites with no container
    /// are skipped. A linear scan drops a pair that already exists, so two definitions sharing a
    /// prerequisite container give one link.
    /// </summary>
    private void RebuildPrerequisiteContainers(BuildingResearchContainer toContainer)
    {
        //Add all prerequisite containers arrows
        foreach (BuildingDefinition d in toContainer.GetAllDefinitions())
        {
            foreach (BuildingDefinition prerequisite in d.GetAllPrerequisites())
            {
                BuildingResearchContainer fromContainer =
                    Game.I.researchRandomizer.GetContainerForDefinition(prerequisite);

                if (fromContainer != null)
                {
                    PrerequisiteLink p = new PrerequisiteLink(fromContainer, toContainer);

                    bool has = false;
                    foreach (PrerequisiteLink link in prerequisiteLinks)
                    {
                        if (link.from == fromContainer && link.to == toContainer)
                        {
                            has = true;
                            break;
                        }
                    }

                    if (!has)
                    {
                        prerequisiteLinks.Add(p);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A directed edge from a prerequisite container to the container that depends on it.
    /// </summary>
    private struct PrerequisiteLink
    {
        public BuildingResearchContainer from;
        public BuildingResearchContainer to;

        public PrerequisiteLink(BuildingResearchContainer _from, BuildingResearchContainer _to)
        {
            from = _from;
            to = _to;
        }
    }

    /// <summary>
    /// One shared list that GetPrerequisiteContainers refills on every call. A caller must finish
    /// with it before calling again.
    /// </summary>
    private List<BuildingResearchContainer> prerequisiteContainers_Cache = new List<BuildingResearchContainer>();

    /// <summary>
    /// Collects the source of every link that ends at the given container, in the order the links
    /// were stored.
    /// </summary>
    private List<BuildingResearchContainer> GetPrerequisiteContainers(BuildingResearchContainer container)
    {
        prerequisiteContainers_Cache.Clear();

        foreach (PrerequisiteLink link in prerequisiteLinks)
        {
            if (link.to == container)
            {
                prerequisiteContainers_Cache.Add(link.from);
            }
        }

        return prerequisiteContainers_Cache;
    }


    /// <summary>
    /// Set by CompleteResearchOf, then read and cleared by the next ShowTree so the completion
    /// animation plays once.
    /// </summary>
    private BuildingDefinition latestCompletedBuilding = null;

    private BaseResearchTreeInstance currentFocusedRti;

    /// <summary>
    /// Refreshes the tree right after the handler switches research. The instant-research cheat
    /// then completes it straight away.
    /// </summary>
    public void SetCurrentResearchingBuilding(BuildingDefinition def)
    {
        researchHandler.SetCurrentResearchingBuilding(def);
        UpdateInstances();

        if (TConfig.I.CheatInstantResearch)
        {
            researchHandler.CompleteCurrentResearch(false);
        }
    }

    /// <summary>
    /// Passes the target to every instance. A target that is not a tree instance reaches them as
    /// null, but it is still stored as the focus.
    /// </summary>
    public void ChangeTarget(BaseResearchTreeInstance target_inst)
    {
        currentFocusedRti = target_inst;

        foreach (ResearchTreeInstance_Tree rtInstance in allInstances.Values)
        {
            rtInstance.ChangeTarget(target_inst as ResearchTreeInstance_Tree);
        }

        UpdateInstances();
    }

    /// <summary>
    /// Does nothing when research is unavailable. Otherwise it updates the tabs, slot layout and
    /// scrolls, then picks a section by priority: the building being researched, then the last
    /// completed building (with its animation), then the first tab on the very first open, and
    /// otherwise the requested section (-1 meaning 0). The first two branches return early, and so
    /// does the delayed first-tab branch. They rely on SetSection's own UpdateInstances, apart from
    /// the first-open branch.
    /// </summary>
    public void ShowTree(int researchSectionIndex = -1)
    {
        if (!Game.I.researchHandler.IsAvailable())
        {
            return;
        }

        RefreshUnlockMemories();

        MoveToTheMiddleFromBot();

        growthTabButton.SetActive(MechanicsHandler.I.HasUnlocked("ResearchTree_Growth"));
        // The expansion tab needs the mechanic to exist as well as to be unlocked.
        expansionTabButton.SetActive(MechanicsHandler.I.HasMechanicNamed("ResearchTree_Expansion") &&
                                     MechanicsHandler.I.HasUnlocked("ResearchTree_Expansion"));
        educationTabButton.SetActive(MechanicsHandler.I.HasUnlocked("ResearchTree_Education"));
        constructionTabButton.SetActive(MechanicsHandler.I.HasUnlocked("ResearchTree_Construction"));
        communityTabButton.SetActive(MechanicsHandler.I.HasUnlocked("ResearchTree_Community"));
        // Builds the slot layout and prerequisite links on the first call. Later calls only
        // refresh positions.
        ReorderInstances();
        ResetScrolls();

        allInstances.ForEach(x => x.Value.CheckAnimation());

        if (Game.I.researchHandler.IsCurrentlyResearchingSomething())
        {
            BuildingDefinition targetBD = Game.I.researchHandler.GetCurrentResearchingBuilding();
            SetSection(targetBD.ResearchSectionIndex);

            return;
        }
        else if (ObjectUtils.NotNull(latestCompletedBuilding))
        {
            BuildingDefinition lastCompletedBD = latestCompletedBuilding;

            //For now, we only animate those on the main class. We really must change the way we are animating researching completion here
            BuildingResearchContainer container =
                Game.I.researchRandomizer.GetContainerForDefinition(lastCompletedBD);

            if (container != null)
            {
                // A completed building whose container has no instance gets no section change and
                // no animation, but the pending completion is still cleared.
                if (allInstances.ContainsKey(container))
                {
                    ResearchTreeInstance_Tree rtInstance = allInstances[container];

                    SetSection(lastCompletedBD.ResearchSectionIndex);
                    rtInstance.AnimateCompletion();
                }
            }

            latestCompletedBuilding = null;

            return;
        }
        else
        {
            if (!loaded)
            {
                loaded = true;
                // SetFirstSection runs after a 0.1 second delay instead of selecting a section
                // now.
                MonoExtensions.InvokeM(this, SetFirstSection, .1f);
            }
            else
            {
                if (researchSectionIndex == -1)
                {
                    researchSectionIndex = 0;
                }

                SetSection(researchSectionIndex);
            }
        }

        UpdateInstances();
    }

    /// <summary>
    /// Scrolls each section back to the top, but only if it has moved below 0.98. A view already
    /// near the top is left where it is.
    /// </summary>
    private void ResetScrolls()
    {
        for (int i = 0; i < rtSections.Count; i++)
        {
            ResearchTreeSection rts = rtSections[i];
            Scrollbar sb = rts.GetComponentInChildren<Scrollbar>(true);
            if (sb.value < 0.98f)
            {
                sb.value = 1;
                rts.GetComponentInChildren<ScrollRect>(true).normalizedPosition = Vector2.one;
            }
        }
    }

    private void SetFirstSection()
    {
        // Hard-coded first level section (growth)
        firstSectionTabButton.PerformLogic(true);
    }

    private void RefreshSizes()
    {
    }

    /// <summary>
    /// Does nothing when the panel is closed. Building info is hidden before the base close, and
    /// then tab navigation and input focus for the current section are released.
    /// </summary>
    public override void CloseMessage(bool forceClear = false)
    {
        if (!IsOpen)
            return;

        if (Game.I.buildingInfo != null)
        {
            Game.I.buildingInfo.HideAndDeselect();
        }

        base.CloseMessage(forceClear);

        sectionsTabGroup.ControllerTabNavigationEnabled = false;

        StaticInput.ForceInGameStopFocusOn(CurrentSection.FocusGroup);
        ClickAnywhereActions.hasClosedSomething = true;
    }


    /// <summary>
    /// Order matters: instance states are set first, and UpdateAllConnections then reads them to
    /// colour and show arrows. Auto-showing choices happens only while the panel is open.
    /// </summary>
    public void UpdateInstances()
    {
        UpdateOverflowUI();

        // Going from the main pool of RTI's this time, because we have objects that are not being
        // used to represent the RTI objects in the instances list.
        foreach (BuildingResearchContainer def in allInstances.Keys)
        {
            UpdateInstanceStatus(def, allInstances[def]);
        }

        UpdateAllConnections();
        RefreshSizes();

        if (Game.I.researchTree.IsOpen)
        {
            CurrentSection.CheckAutoShowChoices(false);
        }
    }

    /// <summary>
    /// The points are shown only when above zero, so zero or negative values hide the widget.
    /// </summary>
    private void UpdateOverflowUI()
    {
        if (Game.I.researchHandler.overflowPoints > 0)
        {
            overflowPointsUI.SetNumber(Game.I.researchHandler.overflowPoints);
            overflowPointsUI.Show();
        }
        else
        {
            overflowPointsUI.Hide();
        }
    }

    /// <summary>
    /// Skipped while the instance's tier pivot is inactive in the hierarchy. The states are then
    /// tested in a fixed priority order, so the first matching case wins. Here "locked" counts
    /// definitions that are hidden in the tree or exclusive to another elder. For two definitions,
    /// none unlocked, neither hidden nor exclusive nor upcoming: allUpcoming and allLocked are
    /// false, so the third case sets locked-but-visible.
    /// </summary>
    private void UpdateInstanceStatus(BuildingResearchContainer cont, ResearchTreeInstance_Tree rti)
    {
        if (!rti.tr.parent.gameObject.activeInHierarchy)
            return;
        int n = cont.GetAllDefinitions().Count;
        List<BuildingDefinition> definitions = cont.GetAllDefinitions();

        int n_unlocked = 0;
        int n_locked = 0;
        int n_upcoming = 0;

        foreach (BuildingDefinition def in definitions)
        {
            if (def.IsUnlocked())
            {
                n_unlocked++;
            }

            if (def.hiddenInTree || def.ExclusiveToOtherElder)
            {
                n_locked++;
            }

            if (def.UpcomingInFuture)
            {
                n_upcoming++;
            }
        }

        bool allUnlocked = n == n_unlocked;
        bool allLocked = n == n_locked;
        bool allUpcoming = n == n_upcoming;


        // Stays true unless some unlocked definition has a supported path and can be picked as a
        // choice. A container with no definitions keeps it true.
        bool otherChoicesBlocked = true;

        foreach (BuildingDefinition def in definitions)
        {
            if (def.IsUnlocked() && researchHandler.HasItsPathSupported(def) &&
                researchHandler.CouldSelectAsContainerChoice(def))
            {
                otherChoicesBlocked = false;
                break;
            }
        }


        bool hasSome_discovered = false;
        bool hasSome_researching = false;
        bool hasSome_reachable = false;
        bool hasSome_lockedButVisible = false;
        bool hasSome_locked = false;

        // Only unlocked definitions can raise these flags.
        for (int i = 0; i < definitions.Count; i++)
        {
            BuildingDefinition def = definitions[i];

            if (!def.IsUnlocked()) continue;

            if (researchHandler.HasKnowledgeOf(def))
            {
                hasSome_discovered = true;
            }

            if (researchHandler.IsCurrentlyResearching(def))
            {
                hasSome_researching = true;
            }

            if (researchHandler.CanReachWithKnown(def))
            {
                hasSome_reachable = true;
            }

            if (def.IsLockedButVisible())
            {
                hasSome_lockedButVisible = true;
            }

            if (def.IsLocked())
            {
                hasSome_locked = true;
            }
        }

        // When true, the points indicator is hidden. The researching, reachable and
        // future-reachable states leave it false, so they show points.
        bool instanceSetAlready = false;

        // A locked tier hides the instance without completelyHidden, so UpdateConnectionsOfDef
        // keeps arrows into it visible.
        if (!researchHandler.IsTierUnlocked(rti.Tier.index))
        {
            rti.SetHidden();

            instanceSetAlready = true;
            rti.completelyHidden = false;
        }
        else if (n_unlocked == 0 && allUpcoming)
        {
            rti.SetHidden();

            instanceSetAlready = true;
            rti.completelyHidden = true;
        }
        else if (n_unlocked == 0 && !allLocked)
        {
            rti.SetLockedButVisible();

            instanceSetAlready = true;
        }
        else if (!rti.IsChoiceChosen &&
                 otherChoicesBlocked &&
                 (allUnlocked || allLocked))
        {
            rti.SetHidden();

            instanceSetAlready = true;
            rti.completelyHidden = true;
        }
        else if (otherChoicesBlocked && !allUnlocked)
        {
            rti.SetLockedButVisible();

            instanceSetAlready = true;
        }
        else if (hasSome_discovered)
        {
            rti.SetDiscovered();

            instanceSetAlready = true;
        }
        else if (hasSome_researching)
        {
            rti.SetResearching();
        }
        else if (hasSome_reachable)
        {
            rti.SetReachable();
        }
        else if (hasSome_lockedButVisible)
        {
            //Show as a teaser if at least one of does not have requirements
            rti.SetLockedButVisible();

            instanceSetAlready = true;
        }
        else if (hasSome_locked)
        {
            rti.SetLocked();

            instanceSetAlready = true;
        }
        else
        {
            //By default we will set it as future reachable. Because there will
            //be cases where none of the cases are true, and it will result in a
            //grey box, because the instance was not updated.
            //If one day we update the behaviour of this method in such a way that it gets
            //TOO common, then we may change this to not set anything and
            //check for some cases and set it to some generic "unknown state".
            rti.SetFutureReachable();
        }

        // State and size are refreshed before the points lookup, so they still apply when that
        // lookup fails.
        rti.UpdateState();
        rti.RefreshSize();

        // A missing points entry is logged and set to 0, and the method returns before touching
        // the indicator. The next update then finds 0.
        if (!Game.I.researchHandler.containerCurrentPoints.ContainsKey(cont.Id))
        {
            Debug.LogError(string.Format("Could not get points for container ID {0}. Resetting them.", cont.Id));
            Game.I.researchHandler.containerCurrentPoints[cont.Id] = 0;

            return;
        }

        if (instanceSetAlready)
        {
            rti.pointsIndicator.SetActive(false);
        }
        else
        {
            rti.SetCurrentPoints(Game.I.researchHandler.containerCurrentPoints[cont.Id]);
        }
    }

    /// <summary>
    /// Filters this section's containers by comparing each one's SectionIndex with the section's
    /// position in rtSections. It then builds the arrows and colours them through UpdateInstances.
    /// Arrows are made only for links already in prerequisiteLinks, which ReorderInstances fills.
    /// </summary>
    public void TriggerConnectionsCreation(ResearchTreeSection section)
    {
        List<BuildingResearchContainer> containers = allInstances.Keys.LWhere
            (x => x.SectionIndex == rtSections.IndexOf(section));

        CreateAllConnections(section, containers);
        UpdateInstances();
        ReorderInstances();

        // Because this call happens only at the first open of each subsection
        for (int i = 0; i < rtSections.Count; i++)
        {
            //Now we are calling twice at the first open of each subsection :|
            ResearchTreeSection rts = rtSections[i];

            rts.CheckTierHiding();
            rts.CheckTierUnlocking();
        }
    }

    /// <summary>
    /// Refreshes the layout first, so CreateConnection reads current positions. Arrow lists for
    /// every container of the section are created before any arrow is added. Prerequisites in the
    /// same section therefore already have a list when CreateConnectionsOfDef adds to it.
    /// </summary>
    private void CreateAllConnections(ResearchTreeSection section, List<BuildingResearchContainer>
                                                                       containers)
    {
        section.contentRectTr.RefreshLayout();

        for (int i = 0; i < containers.Count; i++)
        {
            BuildingResearchContainer container = containers[i];

            // Now we have keys with multiple values.
            arrowsToDefDict[container] = new List<Arrow>();
            arrowsFromDefDict[container] = new List<Arrow>();
        }

        for (int i = 0; i < containers.Count; i++)
        {
            BuildingResearchContainer container = containers[i];
            CreateConnectionsOfDef(container);
        }

        section.FixArrowsAnchoring();
    }

    /// <summary>
    /// Draws an arrow from each prerequisite container that has an instance, is in the same section
    /// and sits in a lower tier. Other prerequisites are logged and skipped. An arrow counts as an
    /// upgrade when the first definition upgrades the prerequisite's first definition.
    /// </summary>
    private void CreateConnectionsOfDef(BuildingResearchContainer container)
    {
        List<BuildingResearchContainer> prerequisites = GetPrerequisiteContainers(container);

        for (int i = 0; i < prerequisites.Count; i++)
        {
            BuildingResearchContainer prerequisiteContainer = prerequisites[i];

            if (prerequisiteContainer == null)
                continue;

            if (!allInstances.ContainsKey(prerequisiteContainer))
            {
                Debug.Log(string.Format("Prerequisite {0} not found in instances", prerequisiteContainer));
                continue;
            }

            if (prerequisiteContainer.SectionIndex != container.SectionIndex)
            {
                Debug.LogWarning(string.Format(
                                     "Cannot connect (wrong section) prerequisite {0} of section {1} with {2} of section {3}",
                                     prerequisiteContainer, prerequisiteContainer.SectionIndex, container,
                                     container.SectionIndex));
                continue;
            }

            if (prerequisiteContainer.TierIndex >= container.TierIndex)
            {
                Debug.LogWarning(string.Format(
                                     "Cannot connect (too high tier) prerequisite {0} at tier {1} with {2} at tier {3}",
                                     prerequisiteContainer, prerequisiteContainer.TierIndex, container,
                                     container.TierIndex));
                continue; //Not allowed for now
            }

            Arrow arrow = CreateConnection(allInstances[prerequisiteContainer], allInstances[container]);
            arrow.IsUpgrade = false;

            if (container.IsAnUpgrade() && container.GetFirstDefinition().IsUpgradeOf
                    (prerequisiteContainer.GetFirstDefinition()))
            {
                arrow.IsUpgrade = true;
            }

            // The same-section check above guarantees that CreateAllConnections has given the
            // prerequisite its arrow list.
            arrowsFromDefDict[prerequisiteContainer].Add(arrow);
            arrowsToDefDict[container].Add(arrow);
        }
    }

    /// <summary>
    /// True only when the slot holds a placeholder. Null slots and real instances give false.
    /// </summary>
    private bool IsEmptyInstance(int tierIndex, int slotIndex)
    {
        if (allTiersTransformLists[tierIndex] == null)
        {
            Debug.LogError(string.Format(
                               "Trying to get an instance of empty tier {0}! Maybe it was not generated as it had no instances?",
                               tierIndex));
            return false;
        }

        Transform tr = allTiersTransformLists[tierIndex][slotIndex];

        if (tr == null)
        {
            return false;
        }

        if (tr.GetComponent<ResearchTreeInstance_Empty>() != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only when the slot holds a real instance. CreateConnection uses it to find instances
    /// that sit between two tiers.
    /// </summary>
    private bool HasNonEmptyAt(int tierIndex, int slotIndex)
    {
        Transform tr = allTiersTransformLists[tierIndex][slotIndex];

        if (tr != null && tr.GetComponent<ResearchTreeInstance_Tree>() != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A null slot takes its answer from the instance in the previous slot. A placeholder gives
    /// false.
    /// </summary>
    private bool IsAtHalfInstance(int tierIndex, int slotIndex)
    {
        Transform tr = allTiersTransformLists[tierIndex][slotIndex];

        if (tr == null)
        {
            return allTiersTransformLists[tierIndex][slotIndex - 1].GetComponent<ResearchTreeInstance_Tree>()
                .isAtHalf;
        }
        else
        {
            if (tr.GetComponent<ResearchTreeInstance_Empty>() != null)
            {
                return false;
            }

            else
            {
                ResearchTreeInstance_Tree rti = tr.GetComponent<ResearchTreeInstance_Tree>();
                return rti != null && rti.isAtHalf;
            }
        }
    }

    /// <summary>
    /// Chooses the arrow route. With rtiSize 80, gap 2 and arrow size 10, the start offset is 42
    /// down (54 if the source is not discovered), and the end offset is 52 up. A straight arrow is
    /// used when both ends share a slot and no instance sits between them. A two-point bend is used
    /// when the tiers are adjacent or the target's slot is clear. Otherwise there is a four-point
    /// detour.
    /// </summary>
    private Arrow CreateConnection(ResearchTreeInstance_Tree fromRti, ResearchTreeInstance_Tree toRti)
    {
        Vector3 startPoint = UIUtils.WorldToUIPoint(fromRti.transform.position, true,
                                                    false, null, true);
        Vector3 endPoint = UIUtils.WorldToUIPoint(toRti.transform.position, true, false, null, true);

        //Arrow offsets
        bool tiersAreContiguos = Mathf.Abs(fromRti.Tier.index - toRti.Tier.index) == 1;
        bool tiersOfTargetAreContiguous = false;
        bool sameSlot = (fromRti.slotIndex == toRti.slotIndex);

        if (tiersAreContiguos)
        {
            if (sameSlot)
            {
                tiersOfTargetAreContiguous = true;
            }
        }
        else
        {
            if (sameSlot)
            {
                tiersOfTargetAreContiguous = true;

                // Any real instance in the source slot of an in-between tier blocks the straight
                // path.
                for (int middleTierIndex = fromRti.Tier.index + 1; middleTierIndex < toRti.Tier.index; middleTierIndex++)
                {
                    if (HasNonEmptyAt(middleTierIndex, fromRti.slotIndex))
                    {
                        tiersOfTargetAreContiguous = false;
                        break;
                    }
                }
            }
        }

        Vector3[] optionalOffsets = null;

        var fromRtiSizeY = rtiSize / 2;
        var toRtiSizeY = rtiSize / 2 + arrowDimensionY;

        fromRtiSizeY += separateArrowOffset;
        toRtiSizeY += separateArrowOffset;

        fromRtiSizeY += fromRti.IsDiscovered() ? 0 : researchPointsOffsetY;

        float xDif = (endPoint - startPoint).x;

        int startingArrowOffset = 100 / 2;
        int upwardsArrowOffset = 100 / 2;

        int defaultXOffset = 0;

        int arrowLocalHorizontalOffset = 0;
        int afterYAll_XOffset = 0;
        int afterYStart_XOffset = 0;
        Vector3 startOffset = Vector3.down * fromRtiSizeY + Vector3.right * arrowLocalHorizontalOffset;


        Vector3 endOffset = Vector3.up * toRtiSizeY;

        //First, check for adjacent ones and just put them as always down and flat.
        if (!tiersOfTargetAreContiguous)
        {
            bool isSlotFreeUntilTarget = true;

            {
                for (int middleTierIndex = fromRti.Tier.index + 1;
                     middleTierIndex < toRti.Tier.index;
                     middleTierIndex++)
                {
                    if (HasNonEmptyAt(middleTierIndex, toRti.slotIndex))
                    {
                        isSlotFreeUntilTarget = false;
                        break;
                    }
                }
            }

            // With a start offset of 42, this is 50 - 42 = 8, so the first point drops 8 below the
            // start offset.
            int verticalStartingArrowOffset = upwardsArrowOffset - fromRtiSizeY;

            if (tiersAreContiguos || isSlotFreeUntilTarget)
            {
                // The two-point route drops, then runs across by the full horizontal distance
                // between the instances.
                optionalOffsets = new Vector3[2];
                optionalOffsets[0] = Vector3.down * (verticalStartingArrowOffset + defaultXOffset);
                optionalOffsets[1] =
                    optionalOffsets[0] + Vector3.right * (xDif + arrowLocalHorizontalOffset);
            }
            else
            {
                //Set as an offset inside the RTI spaces
                optionalOffsets = new Vector3[4];
                // With an end offset of 52, this is 50 + 52 = 102 above the target.
                var verticalEndingArrowOffset = startingArrowOffset + endOffset.y;

                bool isTargetToTheEastSide = endPoint.x >= startPoint.x;
                Vector3 horizontalDirection = isTargetToTheEastSide ? Vector3.right : Vector3.left;
                // Going west the sideways step is 50 left plus 4 right, so it moves 46. Going east
                // it moves 50.
                var westOrEast_defaultXOffset = isTargetToTheEastSide ? 0 : 4;

                Vector3 dif = (endPoint - startPoint);

                optionalOffsets[0] = Vector3.down * (verticalStartingArrowOffset + defaultXOffset);
                optionalOffsets[1] = optionalOffsets[0] +
                                     horizontalDirection * (startingArrowOffset +
                                                            afterYStart_XOffset) +
                                     Vector3.right * (afterYAll_XOffset + westOrEast_defaultXOffset);
                optionalOffsets[3] = dif +
                                     Vector3.up * verticalEndingArrowOffset;
                // The third point keeps the fourth point's height but the second point's x, so the
                // path runs vertically before crossing over to the target.
                optionalOffsets[2] = optionalOffsets[3];
                optionalOffsets[2].x = optionalOffsets[1].x;
            }
        }

        // When verbose is set, both transforms and the offsets are logged as errors.
        if (verbose)
        {
            Cat.Debug.LogError(fromRti.transform.ToString());
            Cat.Debug.LogError(toRti.transform.ToString());
            Cat.Debug.LogError(optionalOffsets.ToJoinedString("", "", ", "));
        }

        Arrow arrow = Game.I.arrowsHandler.CreateDynamicArrowFromTo(fromRti.transform, toRti.transform, 0,
                                                                    true, 0f, 0f,
                                                                    startOffset, endOffset, optionalOffsets);

        ResearchTreeSection fromTierRt = GetResearchTreeSection(fromRti);
        string name = "Arrow-" + fromRti.name + "-" + toRti.name;
        arrow.name = name;
        Transform arrowTranform = arrow.transform;
        // Parented under the source's section with world position kept, then the scale is reset.
        arrowTranform.SetParent(fromTierRt.arrowsAnchorTr, true);
        arrowTranform.localScale = Vector3.one;

        return arrow;
    }

    /// <summary>
    /// Uses the container's SectionIndex as the index into rtSections.
    /// </summary>
    private ResearchTreeSection GetResearchTreeSection(ResearchTreeInstance_Tree rti)
    {
        return rtSections[
            rti.Container.SectionIndex
        ];
    }

    /// <summary>
    /// The focused pass runs after the pass over every container, so the focused colour overrides
    /// the state colours. Its arrows are then moved to the front.
    /// </summary>
    private void UpdateAllConnections()
    {
        // Going from the main pool of RTI's this time, because we have objects that are not being
        // used to represent the RTI objects in the instances list.
        foreach (BuildingResearchContainer def in allInstances.Keys)
        {
            UpdateConnectionsOfDef(def);
        }

        UpdateConnectionsOfCurrentFocused();

        foreach (Arrow arrow in arrowsToReposition)
        {
            arrow.transform.SetAsLastSibling();
        }

        arrowsToReposition.Clear();
    }

    /// <summary>
    /// A focus that is not a tree instance, or whose section has no arrows yet, is logged as an
    /// error and leaves the colours as they are.
    /// </summary>
    private void UpdateConnectionsOfCurrentFocused()
    {
        if (currentFocusedRti == null)
        {
            return;
        }

        ResearchTreeInstance_Tree focusedRti_tree = currentFocusedRti as ResearchTreeInstance_Tree;

        if (focusedRti_tree != null && arrowsToDefDict.ContainsKey(focusedRti_tree.Container))
        {
            List<Arrow> arrows = arrowsToDefDict[focusedRti_tree.Container];

            for (int i = 0; i < arrows.Count; i++)
            {
                Arrow arrow = arrows[i];

                Color color = ToArrowColor;

                arrow.SetColor(ArrowColor.COLORABLE, color);

                arrowsToReposition.Add(arrow);
            }
        }
        else
        {
            Cat.Debug.LogError("Trying to get current focused RTI to connect, but failing.");
        }
    }

    /// <summary>
    /// Returns for containers whose section has no arrows yet. CreateAllConnections fills both
    /// dictionaries together, so checking one covers the other. Visibility is set first, then a
    /// colour by state: locked, then researching or discovered, then reachable, then the base
    /// colour. A HIDDEN state then overrides that colour or hides the arrows.
    /// </summary>
    private void UpdateConnectionsOfDef(BuildingResearchContainer cont)
    {
        if (!allInstances.ContainsKey(cont))
        {
            Debug.LogError(string.Format("No {0} found in the instances!", cont));
        }

        if (!arrowsFromDefDict.ContainsKey(cont))
        {
            return;
        }

        List<Arrow> arrowsToDef = arrowsToDefDict[cont];

        // Arrows are hidden only for instances that are completely hidden, not for those hidden
        // because their tier is locked.
        if (allInstances[cont].state == ResearchTreeInstanceState.HIDDEN && allInstances[cont].completelyHidden)
        {
            for (int i = 0; i < arrowsToDef.Count; i++)
            {
                arrowsToDef[i].Hide();
            }
        }
        else
        {
            for (int i = 0; i < arrowsToDef.Count; i++)
            {
                arrowsToDef[i].Show();
            }
        }

        if (allInstances[cont].state == ResearchTreeInstanceState.LOCKED)
        {
            foreach (Arrow arrow in arrowsToDef)
            {
                arrow.SetColor(ArrowColor.COLORABLE, LockedArrowColor);
            }
        }
        else if (allInstances[cont].IsResearching() || allInstances[cont].IsDiscovered())
        {
            for (int i = 0; i < arrowsToDef.Count; i++)
            {
                arrowsToDef[i].SetColor(ArrowColor.COLORABLE, ToArrowColor);
            }
        }
        else if (allInstances[cont].IsReachable())
        {
            for (int i = 0; i < arrowsToDef.Count; i++)
            {
                arrowsToDef[i].SetColor(ArrowColor.COLORABLE, ReachableArrowColor);
            }
        }
        else
        {
            for (int i = 0; i < arrowsToDef.Count; i++)
            {
                arrowsToDef[i].SetColor(ArrowColor.COLORABLE, BaseArrowColor);
            }
        }

        if (allInstances[cont].state == ResearchTreeInstanceState.HIDDEN)
        {
            if (HIDE_ARROWS_TO_HIDDEN_TIERS)
            {
                for (int i = 0; i < arrowsToDef.Count; i++)
                {
                    arrowsToDef[i].Hide();
                }
            }
            else
            {
                for (int i = 0; i < arrowsToDef.Count; i++)
                {
                    arrowsToDef[i].SetColor(ArrowColor.COLORABLE, HiddenArrowColor);
                }
            }
        }
    }

    /// <summary>
    /// Only records the building. The section change and animation happen on the next ShowTree.
    /// </summary>
    public void CompleteResearchOf(BuildingDefinition def)
    {
        latestCompletedBuilding = def;
    }

    /// <summary>
    /// Calls ClearCompletion on every instance.
    /// </summary>
    public void ClearCompletion()
    {
        foreach (ResearchTreeInstance_Tree rti in allInstances.Values)
        {
            rti.ClearCompletion();
        }
    }

    /// <summary>
    /// The UI Tabs in the top
    /// </summary>
    public TabButtonsGroup sectionsTabGroup;

    public TabButton firstSectionTabButton;
    public TabButton growthTabButton;
    public TabButton expansionTabButton;
    public TabButton constructionTabButton;
    public TabButton communityTabButton;
    public TabButton educationTabButton;

    /// <summary>
    /// Index into both rtSections and the tab buttons, kept by SetSection.
    /// </summary>
    public int CurrentSectionIndex;

    public UnlockGaugeUI unlockGauge;

    /// <summary>
    /// The handler is attached before the group is initialised, so any selection the group raises
    /// from then on reaches HandleTabSelection.
    /// </summary>
    private void InitSectionTabs()
    {
        sectionsTabGroup.onTabSelection += HandleTabSelection;
        sectionsTabGroup.Initialise();
    }

    /// <summary>
    /// A tab's group index is used directly as the section index.
    /// </summary>
    private void HandleTabSelection(TabButton tabButton)
    {
        SetSection(tabButton.tabGroupIndex);
    }

    public ResearchTreeSection CurrentSection
    {
        get { return rtSections[CurrentSectionIndex]; }
    }

    /// <summary>
    /// The index must be valid for both the tab buttons and rtSections. Moving the section to the
    /// end of its siblings draws it above the others. Controller navigation and focus then move to
    /// it, and the tree is refreshed.
    /// </summary>
    public void SetSection(int sectionIndex)
    {
        CurrentSectionIndex = sectionIndex;

        sectionsTabGroup.buttons[sectionIndex].VisualSelect();
        rtSections[sectionIndex].transform.SetAsLastSibling();

        rtSections[sectionIndex].Show();
        sectionsTabGroup.ControllerTabNavigationEnabled = true;
        StaticInput.ForceInGameStartFocusOn<ResearchTreeInfoHover>(rtSections[sectionIndex].FocusGroup);
        UpdateInstances();
    }

    private void RefreshUnlockMemories()
    {
    }

    /// <summary>
    /// Holds a container and the tier pivot it belongs under until BackgroundTasksLoadingCO creates
    /// its instance.
    /// </summary>
    public class DeferredCreation
    {
        public GameObject TierPivotGO;
        public BuildingResearchContainer Container;
    }
}
