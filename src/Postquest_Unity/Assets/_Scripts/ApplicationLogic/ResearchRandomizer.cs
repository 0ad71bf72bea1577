/*
 * Builds the randomized research layout at game start and places the starting buildings on the
 * map. InitialiseAvailableBuildings clears every research tier, fills completeTier0 with randomly
 * chosen starting buildings, then wraps each Always-usage definition and each Alternate tag in
 * BuildingResearchContainers and adds each to the research tier named by its TierIndex.
 * allContainers keeps tier 0's containers followed by the others, and the lookup methods search it
 * in that order. InitialiseTier0 also collects alreadyKnownBuildings, so it must run before
 * EnableKnowledgeOfInitialBuildings. SpawnInitialBuildings is a coroutine that places starting
 * wood, elder-specific buildings and food clumps, spreading placement attempts across frames.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ResearchRandomizer : MonoBehaviour
{
    /// <summary>
    /// Set by Initialise; every method that builds through gameController needs Initialise to have
    /// run first.
    /// </summary>
    private Game gameController;
    private List<BuildingDefinition> availableBuildings;
    /// <summary>
    /// Created in InitialiseAvailableBuildings; until then it is null and the lookup methods below
    /// would throw on their foreach.
    /// </summary>
    private List<BuildingResearchContainer> allContainers;
    /// <summary>
    /// Definitions to be marked as known at start, filled by InitialiseTier0 and consumed by
    /// EnableKnowledgeOfInitialBuildings.
    /// </summary>
    private List<BuildingDefinition> alreadyKnownBuildings;

    /// <summary>
    /// Tier 0 is refilled by InitialiseTier0 rather than by the per-TierIndex assignment in
    /// InitialiseTiers.
    /// </summary>
    public ResearchTier completeTier0;
    /// <summary>
    /// The starting picks are chosen in InitialiseTier0; initialConstruction is reused later as the
    /// building spawned for the starting wood.
    /// </summary>
    private BuildingDefinition initialFood;
    private BuildingDefinition initialConstruction;
    private BuildingDefinition initialDwelling;

    /// <summary>
    /// If set to true, then alternates with a different id will always be different
    /// even if their tag is the same and there is no switch built in game.
    /// </summary>
    public static bool NEW_GROUP_ALTERNATE = true;

    #region public

    /// <summary>
    /// Returns the first container in allContainers whose definitions include def, or null when
    /// none does; tier 0 containers are checked before the rest.
    /// </summary>
    public BuildingResearchContainer GetContainerForDefinition(BuildingDefinition def)
    {
        foreach (BuildingResearchContainer container in allContainers)
        {
            if (container.GetAllDefinitions().Contains(def))
            {
                return container;
            }
        }

        return null;
    }

    /// <summary>
    /// The outer loop is over containers, so the result is the earliest container that matches any
    /// of defs, not the container of the first def; an empty defs list gives null.
    /// </summary>
    public BuildingResearchContainer GetContainerForDefinitions(List<BuildingDefinition> defs)
    {
        foreach (BuildingResearchContainer container in allContainers)
        {
            foreach (BuildingDefinition def in defs)
            {
                if (container.GetAllDefinitions().Contains(def))
                {
                    return container;
                }
            }
        }

        return null;
    }


    #endregion

    #region initial creation

    public void Initialise(Game gameController)
    {
        this.gameController = gameController;
    }

    /// <summary>
    /// Order matters: tiers are emptied before allContainers is recreated, so repeated calls
    /// rebuild the layout from scratch instead of adding duplicates.
    /// </summary>
    public void InitialiseAvailableBuildings(ResearchHandler researchHandler)
    {
        foreach (ResearchTier tier in researchHandler.GetAllTiers())
        {
            tier.Clear();
        }

        allContainers = new List<BuildingResearchContainer>();
        InitialiseTiers();
    }

    #endregion

    #region rng emlementes

    List<BuildingDefinition> RetrieveAllDefinitions(BuildingDefinition.ResearchUsage usage, string tagFilter = "")
    {
        return Game.I.buildingsHandler.GetDefinitionsByResearchUsage(usage, tagFilter);
    }

    List<BuildingDefinition> RetrieveRandomDefinitions(int number, BuildingDefinition.ResearchUsage usage, string tagFilter = "")
    {
        List<BuildingDefinition> everyBuilding = Game.I.buildingsHandler.GetDefinitionsByResearchUsage(usage, tagFilter);
        // ChooseOutOf removes the picks from the list returned by the handler, so that list is
        // left shorter after this call.
        return ChooseOutOf(number, everyBuilding);
    }

    /// <summary>
    /// Picks number distinct entries by removing each pick from the given list, which the caller
    /// therefore sees shrink; for example choosing 2 out of 5 returns 2 definitions and leaves 3 in
    /// from.
    /// </summary>
    List<BuildingDefinition> ChooseOutOf(int number, List<BuildingDefinition> from)
    {
        List<BuildingDefinition> chosenBuildings = new List<BuildingDefinition>();
        // Asking for more than the list holds throws instead of returning a partial result.
        if (from.Count < number)
        {
            throw new System.Exception($"Cannot choose enough buildings! Asking {number} but we have {from.Count}");
        }

        for (int i = 0; i < number; i++)
        {
            RandomUtilities.ChooseOne(from, true);
            int randomIndex = CRandom.I.Int(from.Count);
            BuildingDefinition randomBuilding = from[randomIndex];
            chosenBuildings.Add(randomBuilding);
            from.RemoveAt(randomIndex);
        }

        return chosenBuildings;
    }

    #endregion

    #region initial assignments

    /// <summary>
    /// Tier 0 goes into allContainers first, then the Always containers, then the Alternate ones,
    /// which fixes the search order used by the lookup methods.
    /// </summary>
    void InitialiseTiers()
    {
        InitialiseTier0();
        allContainers.AddRange(completeTier0.GetAllContainers(false));

        List<BuildingResearchContainer> allBuildingContainers = new List<BuildingResearchContainer>();

        //always containers
        List<BuildingDefinition> alwaysDefinitions = Game.I.buildingsHandler.GetDefinitionsByResearchUsage(BuildingDefinition.ResearchUsage.Always);
        foreach (BuildingDefinition def in alwaysDefinitions)
        {
            if (def == null)
            {
                Debug.LogError("ResearchRandomizer: Error creating container, null def");
                continue;
            }

            if (CreateContainer(def) == null)
            {
                Debug.LogError("ResearchRandomizer: Error creating container for " + def.name);
                continue;
            }

            // Each Always definition gets its own container, placed by its tier and slot index.
            allBuildingContainers.Add(CreateContainer(def));
        }

        if (DConfig.I.researchRandomizerVerbose) Debug.Log($"ResearchRandomizer: {alwaysDefinitions.Count} always used buildings");

        // alternate containers
        List<BuildingResearchContainer> alternateAndFillDefsPerTag = new List<BuildingResearchContainer>();
        // The set holds each non-empty Alternate tag once, so every tag gets exactly one call to
        // PrepareAlternateContainersForTag.
        var distinctTags = RetrieveAllResearchTagsForAlternates();
        foreach (string tag in distinctTags)
        {
            var distinctGroupIds = RetrieveAllGroupIDsForTag(tag);

            alternateAndFillDefsPerTag.AddRange(PrepareAlternateContainersForTag(tag, distinctGroupIds));
        }
        allBuildingContainers.AddRange(alternateAndFillDefsPerTag);

        allContainers.AddRange(allBuildingContainers);

        // Null entries are logged and skipped, so one bad container does not stop the rest from
        // reaching their tiers.
        foreach (var container in allBuildingContainers)
        {
            if (container == null)
            {
                Debug.LogError("ResearchRandomizer: Error, null container");
                continue;
            }

            // TierIndex comes from the first definition of the container, via DefToContainerIndex.
            Game.I.researchHandler.GetTier(container.TierIndex).Add(container);
        }
    }

    /// <summary>
    /// Matches by definition ID, and only containers that have already made a choice count.
    /// </summary>
    public bool HasChosenInContainers(BuildingDefinition def)
    {
        foreach (var container in allContainers)
        {
            if (container.AlreadyChosen && container.ChosenDefID == def.ID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Definitions with an empty tag are left out, so untagged Alternate buildings never get a
    /// container.
    /// </summary>
    HashSet<string> RetrieveAllResearchTagsForAlternates()
    {
        HashSet<string> alternateBuildingTags = new HashSet<string>();

        foreach (BuildingDefinition def in Game.I.buildingsHandler.GetAllDefinitions_NoAlloc())
        {
            if (def.researchUsage == BuildingDefinition.ResearchUsage.Alternate && def.researchUsageTag != "")
            {
                alternateBuildingTags.Add(def.researchUsageTag);
            }
        }

        return alternateBuildingTags;
    }

    /// <summary>
    /// Collects the distinct non-empty group IDs of one tag's Alternate definitions; an empty
    /// result makes PrepareAlternateContainersForTag build a single container for the whole tag.
    /// </summary>
    string[] RetrieveAllGroupIDsForTag(string researchTag)
    {
        HashSet<string> alternateBuildingTags = new HashSet<string>();

        foreach (BuildingDefinition def in Game.I.buildingsHandler.GetAllDefinitions_NoAlloc())
        {
            if (def.researchUsage == BuildingDefinition.ResearchUsage.Alternate
                && def.researchUsageTag == researchTag
                && def.researchUsageGroupId != "")
            {
                alternateBuildingTags.Add(def.researchUsageGroupId);
            }
        }

        return alternateBuildingTags.ToArray();
    }

    /// <summary>
    /// Packs tier and slot into one index: tier 2, slot 5 gives 2005; a slot index of 1000 or more
    /// would spill into the next tier's range.
    /// </summary>
    int DefToContainerIndex(BuildingDefinition def)
    {
        return def.tierIndex * 1000 + def.tierSlotIndex;
    }

    BuildingResearchContainer CreateContainer(BuildingDefinition def)
    {
        return new BuildingResearchContainer(DefToContainerIndex(def), def);
    }

    /// <summary>
    /// The index comes from defs[0] alone, so the list must be non-empty and its first entry is
    /// taken as the one that places the container.
    /// </summary>
    BuildingResearchContainer CreateContainer(List<BuildingDefinition> defs)
    {
        return new BuildingResearchContainer(DefToContainerIndex(defs[0]), defs);
    }

    /// <summary>
    /// While NEW_GROUP_ALTERNATE is true every tag gets one container holding all of its Alternate
    /// definitions, whatever its group IDs; the per-slot branch runs only when the flag is false
    /// and the tag has groups.
    /// </summary>
    List<BuildingResearchContainer> PrepareAlternateContainersForTag(string tag, params string[] groupIds)
    {
        List<BuildingResearchContainer> result = new List<BuildingResearchContainer>();

        if (NEW_GROUP_ALTERNATE || groupIds.Length == 0)
        {
            List<BuildingDefinition> taggedBuildings = Game.I.buildingsHandler.GetDefinitionsByResearchUsage(BuildingDefinition.ResearchUsage.Alternate, tag);
            result.Add(CreateContainer(taggedBuildings));

            if (DConfig.I.researchRandomizerVerbose) Debug.Log("ResearchRandomizer: For alternate " + tag + " we found " + taggedBuildings.Select(x => x.name).ToJoinedString());
            // All buildings in the shared container should sit in one tier, because only the first
            // one's tier index places the container.
            if(!taggedBuildings.TrueForAll(x => x.tierIndex == taggedBuildings[0].tierIndex))
            {
                Debug.LogWarning($"Tagged buildings for alternate {tag} do not have the same tier index");
            }
        }
        else
        {
            //item in the slot could be null

            Dictionary<string, List<BuildingDefinition>> taggedBuildings = new Dictionary<string, List<BuildingDefinition>>();
            // The longest group decides how many slot containers are made; slots are looked up by
            // researchUsageGroupIdSlot from 0 to maxSlots - 1.
            int maxSlots = 0;

            foreach (var groupId in groupIds)
            {
                List<BuildingDefinition> ofTag = Game.I.buildingsHandler.GetDefinitionsByResearchUsage(BuildingDefinition.ResearchUsage.Alternate, tag, groupId);
                taggedBuildings[groupId] = ofTag;

                maxSlots = Mathf.Max(maxSlots, ofTag.Count);

                var foundInGroup = $"Found tag {tag} and group {groupId}: {ofTag.Count} {ofTag.ToJoinedString()}";
                if (DConfig.I.researchRandomizerVerbose) Debug.Log($"ResearchRandomizer: {foundInGroup}");
            }

            List<BuildingResearchContainer> containersInTag = new List<BuildingResearchContainer>();

            // Each slot container takes the definition at that slot from every group, in
            // dictionary order. With group A holding slots 0 to 2 and group B holding slots 0 and
            // 1, maxSlots is 3 and slot 2 becomes [A2, null].
            for (int iSlot = 0; iSlot < maxSlots; iSlot++)
            {
                List<BuildingDefinition> defsInSlot = new List<BuildingDefinition>();

                foreach (var kvp in taggedBuildings)
                {
                    var defInIndex = kvp.Value.Find(x => x.researchUsageGroupIdSlot == iSlot);

                    if (defInIndex == null && DConfig.I.researchRandomizerVerbose)
                    {
                        Debug.LogWarning("We have a NULL def for slot " + iSlot + " and group id " + kvp.Key);
                    }

                    defsInSlot.Add(defInIndex);
                }

                containersInTag.Add(CreateContainer(defsInSlot));

                // A null entry also fails this test, so a missing slot in any group raises this
                // warning too.
                if (!defsInSlot.TrueForAll(x => x != null && x.tierIndex == defsInSlot[0].tierIndex))
                {
                    Debug.LogWarning($"defsInSlot buildings for alternate {tag} do not have the same tier index");
                }
            }

            // Chains the slot containers so that slot n links to slot n + 1, and the last one
            // keeps no next container.
            for (int iSlot = 0; iSlot < maxSlots - 1; iSlot++)
            {
                containersInTag[iSlot].nextContainer = containersInTag[iSlot + 1];
            }

            result.AddRange(containersInTag);
        }

        return result;
    }

    /// <summary>
    /// Without group IDs, picks one random Alternate definition of the tag; with group IDs, picks
    /// one group at random and returns every definition in it.
    /// </summary>
    List<BuildingDefinition> ChooseAlternateBuildingsForTag(string tag, params string[] groupIds)
    {
        List<BuildingDefinition> chosenBuildings = new List<BuildingDefinition>();

        if (groupIds.Length == 0)
        {
            List<BuildingDefinition> taggedBuildings = Game.I.buildingsHandler.GetDefinitionsByResearchUsage(BuildingDefinition.ResearchUsage.Alternate, tag);
            chosenBuildings.AddRange(ChooseOutOf(1, taggedBuildings));

            if (DConfig.I.researchRandomizerVerbose) Debug.Log($"ResearchRandomizer: Switch {tag}: chosen {chosenBuildings[0].name}");
        }
        else
        {
            int indexOfGroupID = CRandom.I.Int(groupIds.Length);
            string chosenGroupID = groupIds[indexOfGroupID];

            List<BuildingDefinition> taggedBuildings = Game.I.buildingsHandler.GetDefinitionsByResearchUsage(BuildingDefinition.ResearchUsage.Alternate, tag, chosenGroupID);
            string s = $"Switch {tag}: chosen N{taggedBuildings.Count} (";
            foreach (BuildingDefinition def in taggedBuildings)
            {
                s += $"{def.name}, ";
            }
            s += ")";
            if (DConfig.I.researchRandomizerVerbose) Debug.Log($"ResearchRandomizer: {s}");
            chosenBuildings.AddRange(taggedBuildings);
        }

        return chosenBuildings;
    }

    /// <summary>
    /// Looked up by name on each access, so the result is null if no definition has that name.
    /// </summary>
    public BuildingDefinition StartingDwelling { get => Game.I.buildingsHandler.GetDefinitionByName("Bivacco"); }

    public void InitialiseTier0()
    {
        // The pool is every Initial-usage definition that is unlocked; the four category picks
        // below and the rest of tier 0 all come from it.
        var initialUnlockedDefinitions = RetrieveAllDefinitions(BuildingDefinition.ResearchUsage.Initial).LWhere(x => x.IsUnlocked());
        BuildingDefinition initialResearch;

        // The tutorial uses fixed buildings found by name and no dwelling, so the result does not
        // depend on randomness.
        if (Config.IN_TUTORIAL_SCENE)
        {
            initialDwelling = null;
            initialConstruction = Game.I.buildingsHandler.GetDefinitionByName("WoodCollector");
            initialFood = Game.I.buildingsHandler.GetDefinitionByName("BerriesBush");
            initialResearch = Game.I.buildingsHandler.GetDefinitionByName("Pensatory");
        }
        else
        {
            initialDwelling = RandomUtilities.ChooseOne(initialUnlockedDefinitions.Where(def => def.buildingType1 == BuildingType.Dwelling && def.CantBeBuilt == false), true);
            initialConstruction = RandomUtilities.ChooseOne(initialUnlockedDefinitions.Where(def => def.buildingType1 == BuildingType.Raw && def.CantBeBuilt == false), true);
            // Unlike the other picks, food is not filtered by CantBeBuilt here; that check happens
            // when the tier 0 container is added below.
            initialFood = RandomUtilities.ChooseOne(initialUnlockedDefinitions.Where(def => def.buildingType1 == BuildingType.Food), true);
            initialResearch = RandomUtilities.ChooseOne(initialUnlockedDefinitions.Where(def => def.buildingType2 == BuildingType2.Scale_Research && def.CantBeBuilt == false), true);
        }

        // Removes every definition of the four picked categories, so the unpicked dwellings, raw,
        // food and research buildings stay out of tier 0, and all others join it.
        List<BuildingDefinition> tier0_rest = new List<BuildingDefinition>();
        tier0_rest.AddRange(initialUnlockedDefinitions);
        tier0_rest.RemoveAll(x => x.buildingType1 == BuildingType.Dwelling);
        tier0_rest.RemoveAll(x => x.buildingType1 == BuildingType.Raw);
        tier0_rest.RemoveAll(x => x.buildingType1 == BuildingType.Food);
        tier0_rest.RemoveAll(x => x.buildingType2 == BuildingType2.Scale_Research);

        // Cleared before filling so a second call does not stack containers on top of the previous
        // ones.
        completeTier0.Clear();
        if (initialDwelling != null) { completeTier0.Add(CreateContainer(initialDwelling)); }
        if (initialConstruction != null) { completeTier0.Add(CreateContainer(initialConstruction)); }
        if (initialFood != null && !initialFood.CantBeBuilt) { completeTier0.Add(CreateContainer(initialFood)); }
        if (initialResearch != null) { completeTier0.Add(CreateContainer(initialResearch)); }
      
        Tier0AddAll(tier0_rest);

        #region init

        alreadyKnownBuildings = new List<BuildingDefinition>();
        // Everything placed in tier 0 counts as known, including all definitions of
        // multi-definition containers.
        alreadyKnownBuildings.AddRange(completeTier0.GetAllPossibleDefinitions());

        // One known building per tag, each from an elder trait override when one exists and
        // otherwise chosen at random.
        AddRandomInitialBuilding("research1");
        AddRandomInitialBuilding("dwell0");
        AddRandomInitialBuilding("center0");
        AddRandomInitialBuilding("woodcollect0");

        // Elder traits and the config list can add definitions already in the list, so duplicates
        // are possible here.
        foreach (var trait in Game.I.elderDefinitionHandler.GetTraitsFast<KnownBuildingsElderTrait>())
        {
            alreadyKnownBuildings.AddRange(((KnownBuildingsElderTrait)trait).KnownBuildings);
        }

        foreach (var pair in PConfig.I.AdditionalKnownBuildings.Get())
        {
            alreadyKnownBuildings.Add(pair.def as BuildingDefinition);
        }
        #endregion init
    }

    /// <summary>
    /// The first ChangeBuildingElderTrait entry whose tag matches, ignoring case, wins and skips
    /// the random pick; otherwise the pick is from unlocked definitions of the tag not exclusive to
    /// another elder.
    /// </summary>
    void AddRandomInitialBuilding(string researchTag)
    {
        foreach (var trait in Game.I.elderDefinitionHandler.GetTraitsFast<ChangeBuildingElderTrait>())
        {
            foreach (var pair in ((ChangeBuildingElderTrait)trait).List)
            {
                if (pair.ResearchTagOverride.Equals(researchTag, System.StringComparison.OrdinalIgnoreCase))
                {
                    alreadyKnownBuildings.Add(pair.ChosenBuilding);
                    return;
                }
            }
        }

        IEnumerable<BuildingDefinition> defsOfTier1Warehouse = Game.I.buildingsHandler.GetDefinitionsOfTag(researchTag).Where(x => x.IsUnlocked() && !x.ExclusiveToOtherElder);
        alreadyKnownBuildings.Add(RandomUtilities.ChooseOne(defsOfTier1Warehouse, true));
    }

    /// <summary>
    /// Does nothing when research is disabled; otherwise every collected definition is marked known
    /// before TConfig applies its own initial knowledge.
    /// </summary>
    public void EnableKnowledgeOfInitialBuildings()
    {
        if (GConfig.I.EnabledResearch)
        {
            foreach (BuildingDefinition def in alreadyKnownBuildings)
            {
                gameController.researchHandler.EnableKnowledgeOfBuilding(def, false);
            }

            TConfig.I.EnableKnowledgeOfInitialBuildings();
        }
    }

    /// <summary>
    /// Returns one random entry and leaves completeTier0 untouched.
    /// </summary>
    private BuildingDefinition Tier0RandomlyAddOne(List<BuildingDefinition> buildingDefs)
    {
        return RandomUtilities.ChooseOne(buildingDefs);
    }

    void Tier0AddAll(List<BuildingDefinition> buildingDefs)
    {
        foreach (BuildingDefinition def in buildingDefs)
            completeTier0.Add(CreateContainer(def));
    }

    #endregion

    #region buildings

    /// <summary>
    /// In the tutorial scene every spawn step is skipped, but cheat buildings are still initialised
    /// at the end.
    /// </summary>
    public IEnumerator SpawnInitialBuildings(bool inMidStory = false)
    {
        if (!Config.IN_TUTORIAL_SCENE)
        {
            #region wood
            if (GConfig.I.autoSpawnInitialWood)
            {
                // Passing the same value as min and max places exactly nStartWood copies of the
                // starting construction building.
                RandomlyBuildMultipleTimes(GConfig.I.nStartWood, GConfig.I.nStartWood, initialConstruction);
            }
            #endregion

            #region abandoned, desert only!
            // The non-short-circuit & evaluates both sides; abandoned buildings appear only for
            // the Desert elder and only when inMidStory is true.
            if (Game.I.elderDefinitionHandler.IsCurrent(ElderID.Desert) & inMidStory)
            {
                IEnumerable<BuildingDefinition> abandonablePool = Game.I.buildingsHandler.GetAllUnlockedDefinitions().Where(def => def.canBeInWorld);
                for (int i = 0; i < GConfig.I.nStartAbandoned; i++)
                {
                    // These placements pass ignoreKnowledge, so the abandoned buildings do not
                    // become known.
                    RandomlyBuild(RandomUtilities.ChooseOne(abandonablePool), 1, false, true);
                }
            }
            #endregion

            #region granny world
            // Makes 20 separate FlowerField placement attempts; each one that fails only logs a
            // warning.
            if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.GrannyWorld))
            {
                BuildingDefinition definition = Game.I.buildingsHandler.GetDefinitionByName("FlowerField");
                int maxFlowers = 20;

                for (int i = 0; i < maxFlowers; i++)
                {
                    RandomlyBuild(definition, 1, false, true);
                }
            }
            #endregion

            #region food
            // Worked example, assuming the speed adjustment returns 48: 48 times 1.15 is 55; with
            // a difficulty modifier of 0 the factor leaves 55, with 2 it gives 55 times 0.9, which
            // is 49, and with -0.5 it gives 55 times 1.2, which is 66.
            if (GConfig.I.autoSpawnInitialFood)
            {
                int maxFood = 48;
                maxFood = MonoSingleton<GameSpeedHandler>.II.Adjust(maxFood, 0.75f);
                maxFood = (int)((float)maxFood * 1.15f);
                float diffMod = Game.I.difficultyHandler.DifficultyModifier;
                float factor = 0.4f;
                // A positive modifier uses the small 0.05 factor, so harder settings cut food only
                // a little, while a negative one uses 0.4 and raises food faster.
                if (diffMod > 0f)
                {
                    factor = 0.05f;
                }
                maxFood = (int)((float)maxFood * (1f - diffMod * factor));

                int baseMaxFood = maxFood;

                // A random factor from CRandom.I.Float(-0.2f, 0.25f) is applied, and the result is
                // then floored at 10 so a start never gets almost no food.
                maxFood = (int)(maxFood * (1 + CRandom.I.Float(-0.2f, 0.25f)));
                maxFood = Mathf.Max(maxFood, 10);

                int nTypesMaxFood = 2;

                Debug.Log($"[StartFood] Auto spawning start food total desired: {maxFood} (base {baseMaxFood}) for difficulty {Game.I.difficultyHandler.DifficultyString}");

                List<BuildingDefinition> initialFoodBuildings = Game.I.buildingsHandler.GetDefinitionsOfTag("startfood").Where(x => x.IsUnlocked()).ToList();

                // Each of these elders replaces the whole pool with one fixed building; with a
                // single definition, SpawnInitial picks it for both types.
                if (Game.I.elderDefinitionHandler.IsCurrent(ElderID.Santa))
                {
                    initialFoodBuildings.Clear();
                    initialFoodBuildings.Add(Game.I.buildingsHandler.GetDefinitionByName("BlueBerriesBush"));
                }

                if (Game.I.elderDefinitionHandler.IsCurrent(ElderID.Desert))
                {
                    initialFoodBuildings.Clear();
                    initialFoodBuildings.Add(Game.I.buildingsHandler.GetDefinitionByName("DatePalm1"));

                    // Applied after the floor of 10, so the Desert total can end below 10; for
                    // example 10 becomes 7.
                    maxFood = (int)(maxFood * 0.75f);
                }

                if (Game.I.elderDefinitionHandler.IsCurrent(ElderID.China))
                {
                    initialFoodBuildings.Clear();
                    initialFoodBuildings.Add(Game.I.buildingsHandler.GetDefinitionByName("SoyField"));
                }

                yield return SpawnInitial(initialFoodBuildings, nTypesMaxFood, maxFood);

                // Desert also gets a separate single-type cactus pass aiming for 10, run after the
                // main food spawn has finished.
                if (Game.I.elderDefinitionHandler.IsCurrent(ElderID.Desert))
                {
                    initialFoodBuildings.Clear();
                    initialFoodBuildings.Add(Game.I.buildingsHandler.GetDefinitionByName("Cactus1"));

                    yield return SpawnInitial(initialFoodBuildings, 1, 10);
                }
            }
            #endregion
        }

        TConfig.I.InitCheatBuildings();
    }

    /// <summary>
    /// Splits the desired food across nTypes building types, placing each type in clumps until its
    /// estimated output reaches its share.
    /// </summary>
    IEnumerator SpawnInitial(List<BuildingDefinition> possibleDefs, int nTypes, int totalDesiredPerTurn)
    {
        // Start-terrain placement is required except on island worlds and for the China elder.
        bool mustPlaceInStartTerrains = true;
        if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.IslandWorld) 
            || Game.I.elderDefinitionHandler.IsCurrent(ElderID.China))
        {
            mustPlaceInStartTerrains = false;
        }  

        int totalActualGeneratedPerTurn = 0;
        // Integer division: 55 over 2 types gives 27 for the first type, and the last type is
        // later reassigned the remainder.
        int desiredStartPerTurn = totalDesiredPerTurn / nTypes;
        List<Building> spawnedBuildings = new List<Building>();

        for (int iTypes = 0; iTypes < nTypes; iTypes++)
        {
            // The last type gets whatever is still missing; if the first type produced 30 out of
            // 55, the second aims for 25, so any overshoot shrinks its target.
            if (iTypes == nTypes - 1)
            {
                desiredStartPerTurn = totalDesiredPerTurn - totalActualGeneratedPerTurn;
            }

            BuildingDefinition baseDef;
            // spawnedBuildings holds only the latest clump, so a later type avoids the definition
            // of the previous type's last clump; if that clump was empty, any definition may
            // repeat.
            if (possibleDefs.Count == 1 || spawnedBuildings.Count == 0)
            {
                baseDef = RandomUtilities.ChooseOne(possibleDefs);
            }
            else
            {
                baseDef = RandomUtilities.ChooseOne(possibleDefs.Where(x => x != spawnedBuildings[0].definition));
            }


            // Uses the maximum of the first output resource as the yield of one building.
            int outputPerBuilding = baseDef.OutputResources(0, false)[0].max;
            // For example a share of 27 with 4 per building gives 7 buildings, and three clumps
            // then give 3 per clump.
            int totalNToSpawnThisTurn = Mathf.CeilToInt((desiredStartPerTurn * 1f) / outputPerBuilding);

            int nClumps = 3;
            int nPerClump = Mathf.CeilToInt((totalNToSpawnThisTurn * 1f) / nClumps);

            Debug.Log($"[StartFood] - Chosen  type: {baseDef.name} trying to get a total of {desiredStartPerTurn} with {nClumps} clumps of {nPerClump}");

            //SPAWN
            int internalOffset = 2;
            int nInsideOrOutsideClumps = 1;
            // Two clumps are tried first; the last clump is spawned only if the type still falls
            // short afterwards.
            int nInsideClumps = nClumps - nInsideOrOutsideClumps;

            float stackFactor = 0.05f;
            int stackThreshold = 5;

            int totalFoodGenerationPerTurnForThisType = 0;

            for (int i = 0; i < nInsideClumps; i++)
            {
                int totalFoodGenerationPerTurnForThisClump = 0;

                yield return SpawnBuildingClumps(nPerClump, 1, internalOffset, baseDef, spawnedBuildings, false, mustPlaceInStartTerrains);

                // SpawnBuildingClumps clears the list, so this sums only the buildings placed by
                // the current clump.
                foreach (var building in spawnedBuildings)
                {
                    totalFoodGenerationPerTurnForThisClump += building.outputResources[0].max;
                }

                int inputNumber = baseDef.InputResources(0, false)[0].max;

                totalActualGeneratedPerTurn += totalFoodGenerationPerTurnForThisClump;
                totalFoodGenerationPerTurnForThisType += totalFoodGenerationPerTurnForThisClump;

                // Bonus credit for large clumps, counted toward this type's target but not toward
                // the overall total: input 10 and clump output 20 give 10 minus 5, which is 5,
                // while input 2 and output 12 give 1 minus 5, floored to 0.
                int stackFactorCount = (int)(inputNumber * stackFactor * totalFoodGenerationPerTurnForThisClump) - stackThreshold;
                stackFactorCount = Mathf.Max(stackFactorCount, 0);
                Debug.Log($"[StartFood] - Spawned {spawnedBuildings.Count} {baseDef.name} for a total of {totalFoodGenerationPerTurnForThisClump} Stack factor {stackFactorCount}");
                totalFoodGenerationPerTurnForThisType += stackFactorCount;

                // Stops adding clumps once this type has met its share, bonus credit included.
                if (totalFoodGenerationPerTurnForThisType >= desiredStartPerTurn)
                {
                    break;
                }
            }

            //generate more outside
            if (totalFoodGenerationPerTurnForThisType < desiredStartPerTurn)
            {
                yield return SpawnBuildingClumps(nPerClump, nInsideOrOutsideClumps, internalOffset, baseDef, spawnedBuildings, false, mustPlaceInStartTerrains);

                int totalFoodGenerationPerTurnForThisClump = 0;
                foreach (var building in spawnedBuildings)
                {
                    totalFoodGenerationPerTurnForThisClump += building.outputResources[0].max;
                }
                totalActualGeneratedPerTurn += totalFoodGenerationPerTurnForThisClump;
                totalFoodGenerationPerTurnForThisType += totalFoodGenerationPerTurnForThisClump;

                Debug.Log($"[StartFood] - Spawned outside {spawnedBuildings.Count} {baseDef.name} for a total of {totalFoodGenerationPerTurnForThisClump}");
            }

            Debug.Log($"[StartFood] - Generation V{iTypes}: {baseDef.name} for a total of {totalFoodGenerationPerTurnForThisType}");
        }

        Debug.Log($"[StartFood] Total generated: {totalActualGeneratedPerTurn}");
    }

    /// <summary>
    /// Tries up to 10 random centres, each kept away from the grid edge by internalOffset, and at
    /// each centre tries to place nPerClump buildings; the target is nPerClump times nClumps.
    /// </summary>
    IEnumerator SpawnBuildingClumps(int nPerClump, int nClumps, int internalOffset, BuildingDefinition bDef, List<Building> spawnedBuildings, 
        bool ignoreResources = true,
        bool forceStartTerrain = false)
    {
        // The caller reads this list afterwards to sum the output of exactly the buildings placed
        // by this call.
        spawnedBuildings.Clear();

        int totalToSpawn = nPerClump * nClumps;
        int totSpawned = 0;

        int SAFE_COUNT = 10;

        // Batch placement stays on for the whole clump loop and is switched off at the end,
        // including after the attempt limit breaks the loop.
        Game.I.BuildingPlacementHandler.BATCH_PLACEMENT = true;

        while (totSpawned < totalToSpawn)
        {
            int i = CRandom.I.IntControlled(internalOffset, Grid.GRID_SIZE_X - internalOffset);
            int j = CRandom.I.IntControlled(internalOffset, Grid.GRID_SIZE_Y - internalOffset);

            totSpawned += BuildAround(nPerClump, bDef, spawnedBuildings, i, j, 1, ignoreResources, forceStartTerrain);

            // One frame per centre keeps the placement attempts from running all in a single
            // frame.
            yield return null;

            SAFE_COUNT--;
            if(SAFE_COUNT == 0)
            {
                Debug.LogError("Could not spawn enough " + bDef.name + " on the map!");
                break;
            }
        }

        Game.I.BuildingPlacementHandler.BATCH_PLACEMENT = false;
    }

    void RandomlyBuildMultipleTimes(int min, int max, BuildingDefinition buildingDef, int min_output = 1)
    {
        int numberOfTimes = CRandom.I.Int(min, max + 1); // incusive max
        for (int i = 0; i < numberOfTimes; i++)
        {
            RandomlyBuild(buildingDef, min_output);
        }
    }

    /// <summary>
    /// Places each definition once; forceBuild drops the output requirement, and every definition
    /// becomes known even if its placement failed.
    /// </summary>
    public void RandomlyBuildAll(List<BuildingDefinition> buildingDefs, bool forceBuild = false, bool autoCreatePavement = false)
    {
        for (int i = 0; i < buildingDefs.Count; i++)
        {
            RandomlyBuild(buildingDefs[i], 1, forceBuild, false, autoCreatePavement);
        }
    }

    /// <summary>
    /// Each free inner terrain is used at most once; the loop ends when nBuildings are placed or
    /// the terrains run out.
    /// </summary>
    public void RandomlyBuildUntilFull(int nBuildings)
    {
        List<MapTerrain> allFreeTerrains = gameController.mapController.GetInnerTerrains(10, 4, 20, 8);
        allFreeTerrains = allFreeTerrains.FindAll(x => x.IsFree());

        while (nBuildings > 0 && allFreeTerrains.Count > 0)
        {
            MapTerrain randomTerrain = RandomUtilities.ChooseOne(allFreeTerrains);
            allFreeTerrains.Remove(randomTerrain);

            int superSafeCounter = 0;
            // Tries up to 500 random definitions on this terrain; a success breaks out before the
            // counter grows, so reaching 500 means nothing fit.
            do
            {
                BuildingDefinition randomBuilding = RandomUtilities.ChooseOne(Game.I.buildingsHandler.GetAllDefinitions_NoAlloc());
                if (gameController.buildingsHandler.InstantBuildBuilding(randomTerrain.cell.i, randomTerrain.cell.j, randomBuilding, 1, false) != null)
                {
                    nBuildings--;
                    break;
                }

                superSafeCounter++;

            } while (superSafeCounter != 500);

            if (superSafeCounter == 500)
            {
                Debug.LogWarning("CANNOT PLACE ANYTHING AT  " + randomTerrain.name);
            }
        }
    }

    /// <summary>
    /// Tries every grid cell at most once, in random order, until one placement succeeds, so a
    /// failure means no cell accepted the building.
    /// </summary>
    bool RandomlyBuild(BuildingDefinition buildingDef, int minOutput = 1, bool forceBuild = false, bool ignoreKnowledge = false, bool autoCreatePavement = false)
    {
        HashSet<CellIndices> triedCells = new HashSet<CellIndices>();

        for (int i = 0; i < gameController.grid.gridSizeX; i++)
        {
            for (int j = 0; j < gameController.grid.gridSizeY; j++)
            {
                triedCells.Add(new CellIndices(i, j));
            }
        }

        bool result = false;
        while (triedCells.Count > 0)
        {
            CellIndices randomCell = RandomUtilities.ChooseOne(triedCells);
            triedCells.Remove(randomCell);
            int i = randomCell.i;
            int j = randomCell.j;

            int minOutputToUse = minOutput;

            // Buildings without outputs, and forced builds, need no minimum output at their cell.
            if (!buildingDef.HasAnyOutputResources())
            {
                minOutputToUse = 0;
            }

            if (forceBuild)
            {
                minOutputToUse = 0;
            }

            if (gameController.buildingsHandler.InstantBuildBuilding(i, j, buildingDef, minOutputToUse, forceBuild, autoCreatePavement) != null)
            {
                result = true;
                Debug.Log("Randomly placed building " + buildingDef.name);
                break;
            }
        }

        if (!result)
        {
            Debug.LogWarning("CANNOT PLACE " + buildingDef + " ANYWHERE");
        }

        // Knowledge is enabled even when placement failed, unless the caller asked to ignore it.
        if(ignoreKnowledge == false)
        {
            gameController.researchHandler.EnableKnowledgeOfBuilding(buildingDef, false);
        }

        return result;
    }

    /// <summary>
    /// All placements start from the same centre; the return value counts only the successful ones.
    /// </summary>
    int BuildAround(int nBuildings, BuildingDefinition buildingDef, List<Building> spawnedBuildings, int around_x, int around_y, int min_output = 1, bool ignoreResources = false, bool forceStartTerrain = false)
    {
        int nBuilt = 0;
        for (int i = 0; i < nBuildings; i++)
        {
            bool built = BuildAround(buildingDef, spawnedBuildings, around_x, around_y, min_output, ignoreResources, forceStartTerrain);
            if (built)
            {
                nBuilt += 1;
            }
        }
        return nBuilt;
    }

    /// <summary>
    /// Random walk from the centre: up to 50 tries, each moving by a random offset on both axes
    /// clamped to the grid, returning true at the first successful placement.
    /// </summary>
    bool BuildAround(BuildingDefinition buildingDef, List<Building> spawnedBuildings, int around_x, int around_y, int min_output = 1, 
        bool ignoreResources = false,
        bool forceOnStartTerrains = false)
    {
        int i = around_x;
        int j = around_y;
        int superSafeCounter = 50;
        do
        {
            bool createPavement = false;

            // When start terrains are required, a cell outside the start area is not tried and the
            // walk just moves on.
            if (forceOnStartTerrains)
            {
                int terrainID = MapController.MapId(i, j);
                var info = Game.I.mapController.GetTerrain(terrainID);

                if (info.startArea == false)
                {
                    createPavement = true;
                }
            }

            if (createPavement == false)
            {
                int minOutputToUse = min_output;
                // The non-short-circuit | evaluates both checks; either one drops the minimum
                // output to 0.
                if (!buildingDef.HasAnyOutputResources() | ignoreResources)
                {
                    minOutputToUse = 0;
                }

                Building createdBuilding = gameController.buildingsHandler.InstantBuildBuilding(i, j, buildingDef, minOutputToUse);
                if (createdBuilding != null)
                {
                    // The caller's list collects each placed building so clump output can be
                    // summed afterwards.
                    spawnedBuildings.Add(createdBuilding);
                    return true;
                }
            }

            i += CRandom.I.Int(-1, 2);
            j += CRandom.I.Int(-1, 2);
            i = Mathf.Clamp(i, 0, Grid.GRID_SIZE_X - 1);
            j = Mathf.Clamp(j, 0, Grid.GRID_SIZE_Y - 1);

            superSafeCounter--;
        } while (superSafeCounter != 0);

        Debug.LogWarning("Could not spawn enough " + buildingDef.name + " in the clump.");
        return false;
    }

    #endregion
}
