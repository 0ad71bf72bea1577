/*
 * Describes one research tier as an asset: its point cost, the building containers placed in it,
 * and the conditions that unlock it. Points starts from the base points and adjusts them for game
 * speed, a research upgrade, difficulty, rounding and a global science trait. Add routes each
 * container either to the main list, stamping this tier onto its definitions, or to a separate
 * upgrade list. IsUnlocked checks a demo cap, then a saved profile flag, then resource and
 * knowledge requirements, and saves the flag on success. GetBuildResourcesNeeded caches its result
 * for the last section index asked for.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResearchTier : ScriptableObject {
    public int index;
    public int points;
    public int GroupedTier;

    public List<BuildingDefinition> BuildingSubTypesToUnlockTier;
    public List<BuildingDefinition> BuildingDefsToUnlockTier;
    public List<ResourceType> ResourcesToUnlockTier;
    public List<ResourceType> ResourcesToUnlockTier_Other;

    private List<BuildingResearchContainer> containers = new();
    private List<BuildingResearchContainer> separateUpgradeContainers = new();

    public int Points {
        get {
            const float resGroupedTierAdjust = 0.15f;

            float spUpgrade = PConfig.I.SpeedUpResearch.Get();

            // Game speed scales the base first, then the upgrade value grows with GroupedTier:
            // upgrade 0.1 at GroupedTier 3 multiplies the adjusted value by 1.3.
            float resAdjust = MonoSingleton<GameSpeedHandler>.II.Adjust(points, 0.75f) // adjust by game speed
                              * (1 + spUpgrade * GroupedTier); // adjust by grouped tier and game speed research

            float dt = Game.I.difficultyHandler.DifficultyThreatModifier;
            // boosted is the share of the threat modifier above 1, so it is zero at normal or
            // easier difficulty. tier is clamped to 0.1 when GroupedTier is 1 or less, which keeps
            // the Pow result above zero.
            float boosted = Mathf.Max(0.0f, dt - 1.0f);
            float tier = Mathf.Max(0.1f, GroupedTier - 1);
            float increased = boosted * 0.5f;
            float diffEarlyAdjust = boosted * MonoSingleton<BalanceHelper>.I.RESEARCH_POINT_DIFF_SCALING * Mathf.Pow(tier, MonoSingleton<BalanceHelper>.I.RESEARCH_POINT_DIFF_SCALING_POW);

            // Game versions from 103 use the tier-scaled difficulty term; older ones use half of
            // boosted.
            float extremeAdjust = VersionChecker.GameUniqueVersion >= 103 ? diffEarlyAdjust : increased; 
            float finalMin = resAdjust;
            float finalMax = resAdjust * (1 + increased);
            finalMin *= 1.0f + extremeAdjust;
            // make research points always be multiples of 5 when going over 15
            finalMin = finalMin >= 15.0f ? Mathf.FloorToInt(finalMin / 5) * 5 : finalMin;
            finalMax = finalMax >= 15.0f ? Mathf.FloorToInt(finalMax / 5) * 5 : finalMax;
            
            // and make them 10's when going over 150
            finalMin = finalMin >= 150.0f ? Mathf.FloorToInt(finalMin / 10) * 10 : finalMin;
            finalMax = finalMax >= 150.0f ? Mathf.FloorToInt(finalMax / 10) * 10 : finalMax;

            // reduction in research points cost per science
            var scienceValue = GameElementDefinition.ValueFromGlobalTraits<ScienceCostReduction_BuildingTrait>();
            // Each point of the science trait removes 15% of the cost. This is applied after the
            // rounding, so 40 with a trait value of 1 becomes 34.
            var reduction = scienceValue * resGroupedTierAdjust;
            finalMin -= finalMin * reduction;
            finalMax -= finalMax * reduction;

            // Only the rounded minimum is returned as the tier cost.
            int min = Mathf.RoundToInt(finalMin);
            int max = Mathf.RoundToInt(finalMax);

            return min;
        }
    }

    /// <summary>
    /// The set is null until the first call. The section field records which section index, with -1
    /// meaning all sections, the cached set was built for.
    /// </summary>
    private HashSet<ResourceType> _buildResourcesNeeded;
    private int _buildResourcesNeededSection = -1;

    public HashSet<ResourceType> GetBuildResourcesNeeded(int sectionIndex = -1) {
        // if cached list already exsits, use it
        if (_buildResourcesNeeded != null && _buildResourcesNeededSection == sectionIndex) {
            return _buildResourcesNeeded;
        }

        // initialize new set of resources
        _buildResourcesNeeded = new HashSet<ResourceType>();
        _buildResourcesNeededSection = sectionIndex;

        // loop through all buildings
        foreach(var bldg in Game.I.buildingsHandler.GetAllDefinitions_NoAlloc()) {
            // skipping if this buildings belong to different tab
            if (sectionIndex != -1 && bldg.ResearchSectionTierIndex != sectionIndex)
                continue;

            // searching for the buildings that belong to this tier
            if (bldg.tierIndex != index)
                continue;

            // adding the buildings resources we need
            foreach(var rcost in bldg.buildCost) {
                // The HashSet keeps each resource type once, even when several buildings in the
                // tier cost it.
                _buildResourcesNeeded.Add(rcost.type);
            }
        }

        return _buildResourcesNeeded;
    }

    public List<BuildingResearchContainer> SeparateUpgradeContainers {
        get { return separateUpgradeContainers; }
    }

    /// <summary>
    /// Replaces both lists with new instances, unlike Clear, which empties the existing lists in
    /// place.
    /// </summary>
    public void Initialise() {
        containers = new List<BuildingResearchContainer>();
        separateUpgradeContainers = new List<BuildingResearchContainer>();
    }

    public void Clear() {
        containers.Clear();
        separateUpgradeContainers.Clear();
    }

    public void Add(BuildingResearchContainer container) {
        // Upgrades go to the separate list only while ShowUpgradesOnSameSlot is on. Those
        // definitions do not get their tier set here; otherwise upgrades fall through to the main
        // list like any other container.
        if (container.IsAnUpgrade() && GConfig.I.ShowUpgradesOnSameSlot) {
            Debug.LogWarning($"CONTAINER {container} IS AN UPGRADE");
            Debug.LogError($"separateUpgradeContainers: {separateUpgradeContainers}");
            separateUpgradeContainers.Add(container);
        } else {
            // Null definitions inside a container are skipped.
            foreach (BuildingDefinition t in container.GetAllDefinitions()) {
                if (t != null) {
                    t.tier = this;
                }
            }

            containers.Add(container);
        }
    }

    public List<BuildingDefinition> GetAllPossibleDefinitions() {
        var retList = new List<BuildingDefinition>();
        foreach (BuildingResearchContainer brc in GetAllContainers(true)) {
            retList.AddRange(brc.GetAllDefinitions());
        }

        return retList;
    }

    private List<BuildingResearchContainer> GetAllContainers_cache = new();
    /// <summary>
    /// Returns one shared list that is cleared on every call, so a caller holding the result sees
    /// it change on the next call. Copy it to keep it.
    /// </summary>
    public List<BuildingResearchContainer> GetAllContainers(bool upgradesToo = false) {
        GetAllContainers_cache.Clear();
        GetAllContainers_cache.AddRange(containers);
        if (upgradesToo)
            GetAllContainers_cache.AddRange(separateUpgradeContainers);
        return GetAllContainers_cache;
    }

    public override string ToString() {
        string ret = "Tier " + index;
        foreach (var cont in containers) {
            ret += "\n " + cont;
        }

        foreach (var cont in separateUpgradeContainers) {
            ret += "\n UP: " + cont;
        }

        return ret;
    }

    /// <summary>
    /// Groups bgColor under its own heading in the Unity Inspector.
    /// </summary>
    [Header("Appearance")]
    public Color bgColor;

    public bool IsUnlocked() {
        // The demo cap is checked before the saved flag, so demo builds lock these tiers even if
        // the profile marks them unlocked.
        if (GConfig.I.demoEnabled && index >= GConfig.I.demoMaxResearchTier)
            return false;

        if (Game.I.PlayerProfileData.IsTierUnlocked(index))
            return true;
        
        // check that all of the resources could be produced
        bool atLeastOne = true;
        for (int i = 0; i < ResourcesToUnlockTier.Count; i++) {
            var neededRes = ResourcesToUnlockTier[i];
            if (!Game.I.researchHandler.CouldProduceResource(neededRes, false)) {
                atLeastOne = false;
                break;
            }
        }

        // An empty ResourcesToUnlockTier_Other counts as not satisfied.
        bool atLeastOneOther = ResourcesToUnlockTier_Other.Count > 0;
        for (int i = 0; i < ResourcesToUnlockTier_Other.Count; i++) {
            var neededRes = ResourcesToUnlockTier_Other[i];
            if (!Game.I.researchHandler.CouldProduceResource(neededRes, false)) {
                atLeastOneOther = false;
                break;
            }
        }
        
        // One full resource list being producible is enough; the tier stays locked only when both
        // lists fail.
        if (!atLeastOne && !atLeastOneOther)
            return false;

        // Every listed building type and definition must be known as well; any unknown one locks
        // the tier.
        for (int i = 0; i < BuildingSubTypesToUnlockTier.Count; i++) {
            var brc = BuildingSubTypesToUnlockTier[i];
            if (!Game.I.researchHandler.HasKnowledgeOf(brc.buildingType2))
                return false;
        }

        for (int i = 0; i < BuildingDefsToUnlockTier.Count; i++) {
            var bldgDef = BuildingDefsToUnlockTier[i];
            if (!Game.I.researchHandler.HasKnowledgeOf(bldgDef))
                return false;
        }

        // Saving the flag makes later calls return at the profile check without repeating these
        // tests.
        Game.I.PlayerProfileData.SetTierUnlocked(index, true);
        return true;
    }
}
