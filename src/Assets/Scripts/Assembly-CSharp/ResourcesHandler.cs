/*
 * Tracks the amount held of every resource type and answers payment, reservation, capacity and
 * production questions for the rest of the game. The static coroutine LoadDataCO must run first:
 * it loads the resource traits and definitions and builds the name cache and the per-ID extra
 * data. Initialise then creates one ResourcesContainer per definition, keyed by ID, and every
 * query or change goes through those containers. A type can be redirected to another type, set by
 * SetJuxtaposing, and most queries and changes first follow that redirect and then act on the
 * target's container. Pool resources share one cap, which comes from buildings and elder traits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Lives as a scene component and is reached through Game.I.resourcesHandler. Clear resets both the
/// containers and the shared static ResourceType objects, so the definitions can be reused for a
/// later game.
/// </summary>
public class ResourcesHandler : MonoBehaviour, IClearable
{
    public ResourceType pipResourceType;
    public ResourceType blankResourceType;
    public ResourceType orResourceType;
    public ResourceType unknownResourceType;
    public ResourceType elderResourceType;
    public ResourceType scienceResourceType;
    public ResourceType noFoodResourceType;
    public ResourceType hitpointResourceType;
    public TraitDefinition[] foodTraits;
    /// <summary>
    /// Filled once by LoadDataCO and shared by every instance; lookups before loading find a null
    /// list.
    /// </summary>
    private static List<ResourceType> allResourceDefinitions;
    /// <summary>
    /// One SaveData per definition, keyed by ID; it holds the redirect slots read by
    /// HasJuxtaposing.
    /// </summary>
    public static Dictionary<int, ResourceType.SaveData> additionalResourceDefData;
    /// <summary>
    /// Keys are lower-cased trait names, so GetTraitByName matches regardless of case.
    /// </summary>
    private static Dictionary<string, ResourceTrait> allResourceTraits;
    /// <summary>
    /// Replaced wholesale by Initialise; holds one container per loaded definition ID.
    /// </summary>
    public Dictionary<int, ResourcesContainer> resourceContainers = new Dictionary<int, ResourcesContainer>();
    public static bool DEBUG_CHANGES = false;
    /// <summary>
    /// Floor for the shared cap when no elder trait overrides it, and the threshold below which
    /// WillGoOverCap ignores a container.
    /// </summary>
    public static int MIN_CAP = 30;
    /// <summary>
    /// Keyed by the exact definition name, with case kept, unlike the trait table.
    /// </summary>
    private static Dictionary<string, ResourceType> resTypeCache = new Dictionary<string, ResourceType>();
    /// <summary>
    /// Reused by every WillGoOverCap call, so the list returned by one call is emptied and refilled
    /// by the next.
    /// </summary>
    private List<ResourceType> overCapCache = new List<ResourceType>();

    /// <summary>
    /// Uses the Dictionary indexer, so a definition whose ID was not loaded throws
    /// KeyNotFoundException.
    /// </summary>
    public ResourceType.SaveData AData(ResourceType def)
    {
        return additionalResourceDefData[def.ID];
    }

    /// <summary>
    /// Sums Available, which includes amounts added this turn, over pool resources only; creatures
    /// and other non-pool types are skipped.
    /// </summary>
    public int NextTurnTotalResources
    {
        get
        {
            int totalResources = 0;
            foreach (ResourcesContainer resourcesContainer in resourceContainers.Values)
            {
                if (resourcesContainer.ResourceType.CountsAsPoolResource)
                    totalResources += resourcesContainer.Available;
            }
            return totalResources;
        }
    }

    /// <summary>
    /// Same sum as NextTurnTotalResources, but uses CurrentWithoutAdded, so amounts added during
    /// this turn are left out.
    /// </summary>
    public int ThisTurnTotalResources
    {
        get
        {
            int totalResources = 0;
            foreach (ResourcesContainer resourcesContainer in resourceContainers.Values)
            {
                if (resourcesContainer.ResourceType.CountsAsPoolResource)
                    totalResources += resourcesContainer.CurrentWithoutAdded;
            }
            return totalResources;
        }
    }

    /// <summary>
    /// Example: with no elder trait the floor is 30; buildings giving 10 and 15 plus a storage
    /// modifier of 3 give 28, and Max returns 30. A sum of 45 would return 45.
    /// </summary>
    public int CurrentResourceCap
    {
        get
        {
            int minResourceCap = MIN_CAP;
            ResourceCapElderTrait trait;
            if (Game.I.elderDefinitionHandler.TryGetTrait(out trait))
                minResourceCap = trait.Value;
            // With no activable buildings the building sum and the global storage modifier are
            // both skipped, and only the floor applies.
            if (Game.I.buildingsHandler.ActivableBuildings().Count > 0)
            {
                int buildingsResourceCap = 0;
                List<Building> buildingList = Game.I.buildingsHandler.ActivableBuildings();
                for (int index = 0; index < buildingList.Count; index++)
                {
                    Building building = buildingList[index];
                    buildingsResourceCap += building.definition.ActualResourceCap;
                }
                int resourceCap = buildingsResourceCap + GameElementDefinition.ValueFromGlobalTraits<StorageModifier_BuildingTrait>();
                return Mathf.Max(minResourceCap, resourceCap);
            }
            return minResourceCap;
        }
    }

    /// <summary>
    /// Scale resources are never capped. With the shared-cap flag off, the value passes through
    /// unchanged.
    /// </summary>
    public int CheckAgainstCap(int prevValue, int addedValue, ResourceType resType)
    {
        if (resType.IsScale)
            return prevValue + addedValue;
        if (ResourcesPoolGui.CAP_SHARED_AMONG_RESOURCES)
        {
            int totalAccumulated = Game.I.resourcesHandler.ThisTurnTotalResources;
            int remainingCap = Game.I.resourcesHandler.CurrentResourceCap - totalAccumulated;
            // Example: cap 40 and this-turn total 35 leave room for 5, so adding 10 yields prev +
            // 5. A total of 45 gives -5, which is clamped to 0, so nothing is added. A negative
            // addedValue passes through unchanged.
            addedValue = Mathf.Min(addedValue, Mathf.Max(0, remainingCap));
        }
        return prevValue + addedValue;
    }

    /// <summary>
    /// Reports pool resources whose Available exceeds the current cap, and sets totOvercap to the
    /// sum of the excess. Example: cap 50 and Available 62 add 12. Containers under MIN_CAP are
    /// never reported, even if the cap from an elder trait is lower.
    /// </summary>
    public List<ResourceType> WillGoOverCap(out int totOvercap)
    {
        totOvercap = 0;
        overCapCache.Clear();
        int curResourceCap = CurrentResourceCap;
        foreach (ResourcesContainer resourcesContainer in resourceContainers.Values)
        {
            ResourceType def = resourcesContainer.ResourceType;
            int value = resourcesContainer.Available;
            if (value >= MIN_CAP && def.CountsAsPoolResource)
            {
                int diff = value - curResourceCap;
                if (diff > 0)
                {
                    overCapCache.Add(def);
                    totOvercap += diff;
                }
            }
        }
        return overCapCache;
    }

    public List<ResourceType> GetAllResourceTypes()
    {
        return allResourceDefinitions;
    }

    /// <summary>
    /// Linear search by ID; returns null when no definition has the ID.
    /// </summary>
    public ResourceType GetResourceTypeByID(int id)
    {
        foreach (ResourceType resourceType in allResourceDefinitions)
        {
            if (resourceType.ID == id)
                return resourceType;
        }
        return null;
    }

    public ResourceType GetResourceTypeByName(string name)
    {
        return resTypeCache.SafeGet(name);
    }

    /// <summary>
    /// Same linear search as GetResourceTypeByID; HasJuxtaposing uses it to turn a stored redirect
    /// ID back into a definition.
    /// </summary>
    public ResourceType GetDefinitionByID(int ID)
    {
        for (int index = 0; index < allResourceDefinitions.Count; ++index)
        {
            ResourceType resourceType = allResourceDefinitions[index];
            if (resourceType.ID == ID)
                return resourceType;
        }
        return null;
    }

    /// <summary>
    /// Picks among the types that currently have a positive Available. Creature types are excluded
    /// unless considerDynamics is true. When nothing qualifies, it logs an error and returns null.
    /// </summary>
    public ResourceType GetRandomResourceTypeFromCurrent(bool considerDynamics = false)
    {
        List<ResourceType> availableTypes = new List<ResourceType>();
        foreach (KeyValuePair<int, ResourcesContainer> keyValuePair in resourceContainers)
        {
            if (considerDynamics || !keyValuePair.Value.ResourceType.IsCreature)
            {
                if (keyValuePair.Value.Available > 0)
                    availableTypes.Add(keyValuePair.Value.ResourceType);
            }
        }
        if (availableTypes.Count == 0)
        {
            Debug.LogError("NO AVAILABLE RESOURCES!");
            return null;
        }
        return availableTypes.ChooseOne(true);
    }

    /// <summary>
    /// Counts gains only when GConfig.spendOnCommit is on; otherwise only the scale-gem part below
    /// can add anything. Each matching resource contributes its max, and matching compares the ID
    /// of the resource type after its Juxtaposing() mapping.
    /// </summary>
    public float GetNextTurnGain(ResourceType type)
    {
        float add = 0.0f;
        bool spendOnCommit = GConfig.I.spendOnCommit;
        List<Building> buildingList = Game.I.buildingsHandler.AllBuildings();
        for (int index = 0; index < buildingList.Count; index++)
        {
            Building building = buildingList[index];
            if (spendOnCommit)
            {
                for (int i = 0; i < building.GainingResLists.Count; i++)
                {
                    Building.WorkResList gainingResList = building.GainingResLists[i];
                    // Skips the gains of a work action whose output is paused. The special
                    // elder-generated lists below are added without this check.
                    if (!BuildingsHandler.IsOutputPaused(building, gainingResList.WorkAction))
                    {
                        for (int j = 0; j < gainingResList.Resources.Count; j++)
                        {
                            Resource resource = gainingResList.Resources[j];
                            if (resource.type.Juxtaposing().ID == type.ID)
                                add += resource.max;
                        }
                    }
                }
                for (int j = 0; j < building.SpecialElderGeneratedResources.Count; j++)
                {
                    Building.WorkResList workResList = building.SpecialElderGeneratedResources[j];
                    for (int k = 0; k < workResList.Resources.Count; k++)
                    {
                        Resource resource = workResList.Resources[k];
                        if (resource.type.Juxtaposing().ID == type.ID)
                            add += resource.max;
                    }
                }
            }
        }
        // Adds the gem value of the scale linked to this gem type, but only when threats produce
        // attack gems and the type is a scale.
        if (ScalesHandler.ATTACK_GEMS_PRODUCED_BY_THREAT && type.IsScale)
        {
            UIScalesHandler.ScaleDelta scaleDeltaForGem = Game.I.scalesHandlerGUI.GetScaleDeltaForGem(type);
            if (scaleDeltaForGem.Scale != null)
                add += Game.I.scalesHandler.GetTotGemValue(scaleDeltaForGem.Scale, scaleDeltaForGem.Lowering, true);
        }
        return add;
    }

    /// <summary>
    /// Returns a non-positive total: every unit spent lowers it. A redirected type reports the cost
    /// of its target.
    /// </summary>
    public int GetThisTurnCost(ResourceType type)
    {
        ResourceType juxtType;
        if (HasJuxtaposing(type, out juxtType))
            return GetThisTurnCost(juxtType);
        // Commit mode counts every building's spending lists, matched by ID, and then subtracts
        // the food cost. Example: two buildings spending 3 and 2 with a food cost of 1 give -6.
        if (GConfig.I.spendOnCommit)
        {
            int spendingCost = 0;
            List<Building> buildingList = Game.I.buildingsHandler.AllBuildings();
            for (int index = 0; index < buildingList.Count; index++)
            {
                Building building = buildingList[index];
                for (int i = 0; i < building.SpendingResLists.Count; i++)
                {
                    Building.WorkResList spendingResList = building.SpendingResLists[i];
                    for (int j = 0; j < spendingResList.Resources.Count; j++)
                    {
                        Resource resource = spendingResList.Resources[j];
                        if (resource.type.ID == type.ID)
                            spendingCost -= resource.max;
                    }
                }
            }
            return spendingCost - Game.I.buildingsHandler.FoodCostFor(type);
        }
        // Without commit mode, only activated activable buildings count, and their inputs are
        // matched by reference rather than by ID.
        int inputCost = 0;
        List<Building> activableBuildings = Game.I.buildingsHandler.ActivableBuildings();
        for (int index = 0; index < activableBuildings.Count; index++)
        {
            Building building = activableBuildings[index];
            if (building.Activated)
            {
                for (int i = 0; i < building.inputResources.Length; i++)
                {
                    Resource inputResource = building.inputResources[i];
                    if (inputResource.type == type)
                        inputCost -= inputResource.max;
                }
            }
        }
        return inputCost;
    }

    /// <summary>
    /// Only buildings whose definition has exchanges contribute. Each output's max is split over
    /// the current exchange's stages with integer division. Example: max 5 over 2 stages adds 2.
    /// The stage count must be nonzero, or the division throws.
    /// </summary>
    public int GetAverageGain(ResourceType type, List<Building> buildings)
    {
        int averageGain = 0;
        for (int index = 0; index < buildings.Count; ++index)
        {
            Building building = buildings[index];
            if (building.definition.HasExchanges)
            {
                int nProductionStages = building.CurrentExchange.nProductionStages;
                for (int i = 0; i < building.outputResources.Length; ++i)
                {
                    Resource outputResource = building.outputResources[i];
                    if (outputResource.type == type)
                        averageGain += outputResource.max / nProductionStages;
                }
            }
        }
        return averageGain;
    }

    public static IEnumerator LoadDataCO()
    {
        // Lower-casing the key means traits whose names differ only in case overwrite each other,
        // and the last one loaded wins.
        allResourceTraits = new Dictionary<string, ResourceTrait>();
        Pointer<List<ResourceTrait>> allResTraitPtr = new Pointer<List<ResourceTrait>>();
        // The loader coroutines fill the Pointer's reference; it is read only after each yield has
        // finished.
        yield return DataLoader.LoadAllResourceTraitsCO(allResTraitPtr);
        for (int index = 0; index < allResTraitPtr.reference.Count; ++index)
        {
            ResourceTrait resourceTrait = allResTraitPtr.reference[index];
            allResourceTraits[resourceTrait.name.ToLower()] = resourceTrait;
        }

        Pointer<List<ResourceType>> allResDefsPtr = new Pointer<List<ResourceType>>();
        yield return DataLoader.LoadAllResourceDefinitionsCO(allResDefsPtr);
        allResourceDefinitions = allResDefsPtr.reference;
        for (int index = 0; index < allResourceDefinitions.Count; index++)
        {
            ResourceType resDef = allResourceDefinitions[index];
            // Dictionary.Add throws on a repeated key, so definition names must be unique.
            resTypeCache.Add(resDef.name, resDef);
        }
        // Each definition starts with fresh SaveData, so no type has a redirect until
        // SetJuxtaposing writes one.
        additionalResourceDefData = new Dictionary<int, ResourceType.SaveData>();
        for (int index = 0; index < allResourceDefinitions.Count; ++index)
        {
            ResourceType resourceDefinition = allResourceDefinitions[index];
            additionalResourceDefData[resourceDefinition.ID] = new ResourceType.SaveData();
        }
    }

    /// <summary>
    /// Discards any existing containers and creates empty ones for every loaded definition.
    /// LoadDataCO must have finished first.
    /// </summary>
    public void Initialise()
    {
        resourceContainers = new Dictionary<int, ResourcesContainer>();
        for (int index = 0; index < allResourceDefinitions.Count; ++index)
        {
            ResourceType resourceDefinition = allResourceDefinitions[index];
            resourceContainers[resourceDefinition.ID] = new ResourcesContainer(resourceDefinition);
        }
    }

    /// <summary>
    /// Builds the starting resources from the config plus any elder trait extras, swaps the basic
    /// food for a food that known buildings can produce, and then adds each entry at its maximum.
    /// </summary>
    public void InitialiseNewGameStart()
    {
        List<Resource> startingResources = new List<Resource>();
        List<GameElementDefinitionPair> all = PConfig.I.StartingResources.Get();
        for (int i = 0; i < all.Count; i++)
        {
            GameElementDefinitionPair startRes = all[i];
            startingResources.Add(new Resource(startRes.def as ResourceType, startRes.number));
        }
        foreach (StartResourcesElderTrait trait in Game.I.elderDefinitionHandler.GetTraitsFast<StartResourcesElderTrait>())
        {
            foreach (Resource resource in trait.Resources)
            {
                startingResources.Add(new Resource(resource.type, resource.max));
            }
        }

        ResourceType foodResType = Game.I.resourcesHandler.GetResourceTypeByName("FoodBasic");
        ResourceTrait foodTrait = GetTraitByName("FoodBasic");
        List<BuildingDefinition> knownBuildings = Game.I.researchHandler.GetKnownBuildings();
        for (int i = 0; i < knownBuildings.Count; i++)
        {
            List<Resource> outputsFromAllExchanges = knownBuildings[i].GetOutputsFromAllExchanges();
            for (int j = 0; j < outputsFromAllExchanges.Count; j++)
            {
                Resource potentialFoodRes = outputsFromAllExchanges[j];
                // For each known building output that has the FoodBasic trait, it retypes the
                // first starting entry still of the FoodBasic type. The break only leaves the
                // inner loop, so later buildings can retype further FoodBasic entries if there are
                // any.
                if (potentialFoodRes.type.HasTrait(foodTrait))
                {
                    Resource resource = startingResources.FirstOrDefault((Resource r) => r.type == foodResType);
                    if (resource != null)
                    {
                        resource.type = potentialFoodRes.type;
                        break;
                    }
                }
            }
        }

        // Fallback: when no starting entry ends up with the food trait, the first FoodBasic entry
        // becomes the type named "Berries".
        if (startingResources.Count((Resource r) => r.type.HasTrait(foodTrait)) == 0)
        {
            Resource resource = startingResources.FirstOrDefault((Resource r) => r.type == foodResType);
            if (resource != null)
            {
                resource.type = Game.I.resourcesHandler.GetResourceTypeByName("Berries");
            }
        }

        for (int i = 0; i < startingResources.Count; i++)
        {
            Resource res = startingResources[i];
            // Starting entries are added at their max value, and Add skips any entry whose current
            // value is zero.
            res.SetToMaximum();
            if (DEBUG_CHANGES)
                Debug.Log($"Adding starting resource: {res}");
            Add(res);
        }
    }

    /// <summary>
    /// Empties every container and restores each shared ResourceType to its default traits, with
    /// both disabled-as-food flags off.
    /// </summary>
    public void Clear()
    {
        foreach (int resdef in resourceContainers.Keys)
        {
            resourceContainers[resdef].Clear();
        }

        List<ResourceType> allResourceTypes = GetAllResourceTypes();
        for (int i = 0; i < allResourceTypes.Count; i++)
        {
            ResourceType resourceType = allResourceTypes[i];
            resourceType.ClearToDefaultTraits();
            resourceType.DisabledAsFood_Pips = false;
            resourceType.DisabledAsFood_Creatures = false;
        }
    }

    /// <summary>
    /// Pip containers are always cleared completely. For other types, loading undoes this turn's
    /// additions and reservations, and a normal day start calls ClearToday.
    /// </summary>
    public void ResetResourcesDaily(bool loading = false)
    {
        foreach (ResourcesContainer container in resourceContainers.Values)
        {
            ResourceType def = container.ResourceType;
            if (def == pipResourceType)
                container.Clear();
            else if (loading)
            {
                if (ResourcesContainer.ALL_VERBOSE && container.saveData.currentValue > 0)
                    Cat.Debug.LogError($"Loaded Resource: {def.name} Current {container.saveData.currentValue}, Reserved {container.saveData.reservedValue}, Added {container.saveData.addedValue} Available {container.Available}");

                // Example: a save holding current 12 and added 5 loads as current 7 with nothing
                // added or reserved.
                container.saveData.currentValue -= container.saveData.addedValue;
                container.saveData.addedValue = 0;
                container.saveData.reservedValue = 0;

                if (ResourcesContainer.ALL_VERBOSE && container.saveData.currentValue > 0)
                {
                    Cat.Debug.LogError($"Current revised: {def.name} {container.saveData.currentValue}");
                    Cat.Debug.LogError($"Post Revised: {def.name} Current {container.saveData.currentValue}, Reserved {container.saveData.reservedValue}, Added {container.saveData.addedValue} Available {container.Available}");
                }
                // A negative loaded value is only reset to zero for scale types; other types keep
                // the negative value after the warning.
                if (container.saveData.currentValue < 0)
                {
                    Cat.Debug.LogWarning($"Current {def.name} loaded as {container.saveData.currentValue}...");
                    if (container.ResourceType.IsScale)
                    {
                        Cat.Debug.LogError("Reset " + def.name + " to ZERO");
                        container.saveData.currentValue = 0;
                    }
                }
            }
            else
                container.ClearToday();
        }
    }

    /// <summary>
    /// Moves the container's Available to v. Raising goes through a normal Add of the difference.
    /// Lowering forces the current value and drops this turn's added amount. Example: Available 10
    /// and v 4 force current to 4.
    /// </summary>
    public void ForceTo(ResourceType type, int v)
    {
        ResourcesContainer resourcesContainer = resourceContainers[type.ID];
        if (DEBUG_CHANGES)
            Debug.Log($"Forcing {type} value {v}");

        int value = resourcesContainer.Available;
        int diff = v - value;
        if (diff != 0)
        {
            if (diff > 0)
                resourcesContainer.Add(diff);
            else
            {
                resourcesContainer.ForceCurrentValue(v);
                resourcesContainer.addedValue = 0;
            }
        }
    }

    /// <summary>
    /// Uses the resource's current value, not its max, and a zero current is a no-op. The type's
    /// redirect is not followed.
    /// </summary>
    public void Add(Resource r, bool forceImmediate = false)
    {
        if (r.current == 0) return;
        if (DEBUG_CHANGES)
            Debug.Log($"Adding {r.name} value {r.current}");
        resourceContainers[r.type.ID].Add(r.current, forceImmediate);
    }

    public void HandleAdd(GameElementDefinition def, int value)
    {
        Add((ResourceType)def, value);
    }

    /// <summary>
    /// Unlike Add(Resource), a zero value is still passed to the container. forceImmediate is
    /// handed to the container unchanged.
    /// </summary>
    public void Add(ResourceType type, int value, bool forceImmediate = false)
    {
        if (DEBUG_CHANGES)
            Debug.Log($"Adding {type.name} value {value}");
        resourceContainers[type.ID].Add(value, forceImmediate);
    }

    /// <summary>
    /// Removes the current value straight from the container, with no Has check and no redirect.
    /// </summary>
    public void Remove(Resource r)
    {
        if (DEBUG_CHANGES)
            Debug.Log($"Removing {r.name} value {r.current}");
        resourceContainers[r.type.ID].RemoveDirectly(r.current);
    }

    public void HandleRemove(GameElementDefinition def, int value)
    {
        Remove((ResourceType)def, value);
    }

    public void Remove(ResourceType type, int value)
    {
        if (DEBUG_CHANGES)
            Debug.Log($"Removing {type.name} value {value}");
        resourceContainers[type.ID].RemoveDirectly(value);
    }

    /// <summary>
    /// Only slot 0 is written, so a later call replaces the earlier redirect for that type.
    /// </summary>
    public void SetJuxtaposing(ResourceType fromType, ResourceType toType)
    {
        AData(fromType).juxtaposingAsRes[0] = toType.ID;
    }

    /// <summary>
    /// Returns the first nonzero slot, because 0 marks an empty slot; a type with ID 0 therefore
    /// can't be a redirect target. It can return true with a null juxtType when the stored ID
    /// matches no definition.
    /// </summary>
    public bool HasJuxtaposing(ResourceType fromType, out ResourceType juxtType)
    {
        ResourceType.SaveData saveData = AData(fromType);
        for (int i = 0; i < saveData.juxtaposingAsRes.Length; i++)
        {
            if (saveData.juxtaposingAsRes[i] != 0)
            {
                juxtType = GetDefinitionByID(saveData.juxtaposingAsRes[i]);
                return true;
            }
        }
        juxtType = null;
        return false;
    }

    /// <summary>
    /// Sums the redirected values of every type carrying the trait, then compares the sum with
    /// amount.
    /// </summary>
    public bool HasTrait(ResourceTrait trait, int amount)
    {
        return GetTotalValueForTrait(trait) >= amount;
    }

    /// <summary>
    /// Checks in this order: follow the redirect; wild creatures always pass; a trait or class type
    /// passes if any expanded concrete type has enough; otherwise the type must match the active
    /// expansions and its own container must hold enough.
    /// </summary>
    public bool Has(ResourceType _type, int amount = 1)
    {
        ResourceType juxtType;
        if (HasJuxtaposing(_type, out juxtType))
            return Has(juxtType, amount);
        if (_type.IsWildCreature)
            return true;
        if (Building.EXPAND_RESOURCES_FROM_INPUTS && _type.IsTraitOrClass)
        {
            foreach (ResourceType resourceType in ResourceType.ExpandTypeIntoCache(_type))
            {
                if (resourceType.MatchesExpansions && resourceContainers[resourceType.ID].Has(amount))
                    return true;
            }
        }
        if (!_type.MatchesExpansions)
            return false;
        return resourceContainers[_type.ID].Has(amount);
    }

    /// <summary>
    /// Same redirect and expansion gate as Has, but it checks only reserved amounts, and trait or
    /// class types are not expanded.
    /// </summary>
    public bool HasReserved(ResourceType _type, int amount)
    {
        ResourceType juxtType;
        if (HasJuxtaposing(_type, out juxtType))
            return HasReserved(juxtType, amount);
        if (!_type.MatchesExpansions)
            return false;
        return resourceContainers[_type.ID].HasReserved(amount);
    }

    public bool CanPayFor(ResourceType type, int value)
    {
        return Has(type, value);
    }

    /// <summary>
    /// Informational resources always pass. Others need their max amount, checked through Has.
    /// </summary>
    public bool CanPayFor(Resource res)
    {
        if (res.type.IsInformational)
            return true;
        return Has(res.type, res.max);
    }

    public bool CanPayFor(List<Resource> resources)
    {
        return CanPayFor(resources.ToArray());
    }

    /// <summary>
    /// With the cheat flag on, the resources are first added through AddCheatResources, so the
    /// check then passes. Checking stops at the first entry that can't be paid.
    /// </summary>
    public bool CanPayFor(Resource[] resources)
    {
        if (TConfig.I.CheatAddResources)
            Game.I.resourcesHandler.AddCheatResources(resources.ToList());
        for (int index = 0; index < resources.Length; ++index)
        {
            Resource resource = resources[index];
            if (!CanPayFor(resource))
                return false;
        }
        return true;
    }

    public bool Reserve(Resource res)
    {
        return Reserve(res.type, res.max);
    }

    /// <summary>
    /// Follows the redirect, treats informational types as reserved, and otherwise reserves in the
    /// container of the requested type only when Has succeeds. It returns false and changes nothing
    /// when Has fails.
    /// </summary>
    public bool Reserve(ResourceType resourceType, int amount)
    {
        ResourceType juxtType;
        if (HasJuxtaposing(resourceType, out juxtType))
            return Reserve(juxtType, amount);
        if (resourceType.IsInformational)
            return true;
        if (DEBUG_CHANGES)
            Debug.Log($"Trying to reserve {resourceType.name} value {amount}");
        if (Has(resourceType, amount))
        {
            if (DEBUG_CHANGES)
                Debug.Log($"Reserving {resourceType.name} value {amount}");
            resourceContainers[resourceType.ID].Reserve(amount);
            return true;
        }
        if (DEBUG_CHANGES)
            Debug.Log($"Could not reserve {resourceType.name} value {amount}");
        return false;
    }

    public bool UnreserveOrAdd(Resource res)
    {
        return UnreserveOrAdd(res.type, res.max);
    }

    /// <summary>
    /// Always returns true. When enough is reserved, it releases the reservation; otherwise the
    /// full amount is added as new stock.
    /// </summary>
    public bool UnreserveOrAdd(ResourceType resourceType, int amount)
    {
        ResourceType juxtType;
        if (HasJuxtaposing(resourceType, out juxtType))
            return UnreserveOrAdd(juxtType, amount);
        if (HasReserved(resourceType, amount))
        {
            if (DEBUG_CHANGES)
                Debug.Log($"Unreserving {resourceType.name} value {amount}");
            resourceContainers[resourceType.ID].Unreserve(amount);
            return true;
        }
        Add(resourceType, amount);
        return true;
    }

    /// <summary>
    /// Follows redirects before committing, so the amount is committed on the target type's
    /// container.
    /// </summary>
    void CommitReserved(ResourceType resourceType, int amount)
    {
        ResourceType juxtType;
        if (HasJuxtaposing(resourceType, out juxtType))
        {
            CommitReserved(juxtType, amount);
        }
        else
        {
            resourceContainers[resourceType.ID].CommitReserved(amount);
        }
    }

    public void HandleCommitReserved(GameElementDefinition def, int value)
    {
        CommitReserved((ResourceType)def, value);
    }

    /// <summary>
    /// Returns previously spent resources: the spent statistic is decremented by the same amount,
    /// and the amount is added back to the redirect target's container.
    /// </summary>
    public void Restore(ResourceType resourceType, int amount)
    {
        ResourceType juxtType;
        if (HasJuxtaposing(resourceType, out juxtType))
        {
            Restore(juxtType, amount);
        }
        else
        {
            if (DEBUG_CHANGES)
                Debug.Log($"Restoring {resourceType} value {amount}");
            Game.I.statisticsHandler.Decrement(StatisticType.N_RESOURCES_SPENT, resourceType.UNIQUE_ENTITY_ID, amount);
            resourceContainers[resourceType.ID].Add(amount);
        }
    }

    public void Restore(Resource res)
    {
        Restore(res.type, res.max);
    }

    public void Restore(List<Resource> cost)
    {
        for (int i = 0; i < cost.Count; i++)
        {
            Resource res = cost[i];
            Restore(res.type, res.max);
        }
    }

    /// <summary>
    /// Logs each container with a positive Available, listed by type ID rather than by name.
    /// </summary>
    public void Print()
    {
        string str = "";
        str += "Current resources:";
        foreach (int resdef in resourceContainers.Keys)
        {
            if (resourceContainers[resdef].Available > 0)
                str += $"\n{resdef}: {resourceContainers[resdef].Available}";
        }
        Debug.Log(str);
    }

    /// <summary>
    /// Requires the type, after its redirect, to match the active expansions and at least one
    /// building able to produce it now.
    /// </summary>
    public bool CouldProduce(ResourceType resType)
    {
        ResourceType juxtType;
        if (HasJuxtaposing(resType, out juxtType))
            return CouldProduce(juxtType);
        if (!resType.MatchesExpansions)
            return false;
        return Game.I.buildingsHandler.BuildingsThatCanProduce(resType).FastAny();
    }

    /// <summary>
    /// Like CouldProduce, but asks the research handler, so it can count production that is not yet
    /// built.
    /// </summary>
    public bool CouldProduceWithKnowledge(ResourceType resType)
    {
        ResourceType juxtType;
        if (HasJuxtaposing(resType, out juxtType))
            return CouldProduceWithKnowledge(juxtType);
        if (!resType.MatchesExpansions)
            return false;
        return Game.I.researchHandler.CouldProduceResource(resType, false);
    }

    /// <summary>
    /// Marks every output type across all of the building's exchanges as discovered. The flag is
    /// only ever set to true here.
    /// </summary>
    public void HandleCouldProduceFrom(Building b)
    {
        if (!b.definition.HasAnyOutputResources())
            return;
        List<Resource> outputsFromAllExchanges = b.definition.GetOutputsFromAllExchanges();
        for (int index = 0; index < outputsFromAllExchanges.Count; ++index)
        {
            Resource resource = outputsFromAllExchanges[index];
            ResourcesContainer resourcesContainer = resourceContainers[resource.type.ID];
            if (!resourcesContainer.discoveredOnce)
                resourcesContainer.discoveredOnce = true;
        }
    }

    /// <summary>
    /// Marks any undiscovered container whose type an existing building could produce; containers
    /// that are already discovered are left alone.
    /// </summary>
    public void UpdateContainersForResourcesBuildingsCouldProduce()
    {
        foreach (ResourcesContainer resourcesContainer in resourceContainers.Values)
        {
            if (!resourcesContainer.discoveredOnce && CouldProduce(resourcesContainer.ResourceType))
                resourcesContainer.discoveredOnce = true;
        }
    }

    public int GetGemValue(ResourceType resType, bool ignoreAddedWeirdBug = false)
    {
        return GetCurrentResourceValueForType(resType, ignoreAddedWeirdBug);
    }

    /// <summary>
    /// Follows the redirect. With ignoreAddedWeirdBug it returns CurrentWithoutAdded, which leaves
    /// out this turn's additions; otherwise it returns Available.
    /// </summary>
    public int GetCurrentResourceValueForType(
      ResourceType resType,
      bool ignoreAddedWeirdBug = false)
    {
        ResourceType juxtType;
        if (HasJuxtaposing(resType, out juxtType))
            return GetCurrentResourceValueForType(juxtType, ignoreAddedWeirdBug);
        if (ignoreAddedWeirdBug)
            return resourceContainers[resType.ID].CurrentWithoutAdded;
        return resourceContainers[resType.ID].Available;
    }

    public int GetTotalValueForTrait(ResourceTrait trait)
    {
        List<ResourceType> allResourceTypes = Game.I.resourcesHandler.GetAllResourceTypes();
        int totalValue = 0;
        for (int i = 0; i < allResourceTypes.Count; ++i)
        {
            ResourceType resourceType = allResourceTypes[i];
            if (resourceType.HasTrait(trait))
                totalValue += GetCurrentResourceValueForType(resourceType);
        }
        return totalValue;
    }

    public int GetTotalValueFor(ResourceType type)
    {
        return GetCurrentResourceValueForType(type);
    }

    public ResourcesContainer GetResourceContainer(ResourceType type)
    {
        return resourceContainers.SafeGet(type.ID);
    }

    /// <summary>
    /// Lower-cases the name to match the keys written by LoadDataCO.
    /// </summary>
    public ResourceTrait GetTraitByName(string name)
    {
        return allResourceTraits.SafeGet(name.ToLower());
    }

    public void AddCheatResources(List<Resource> bonusResources)
    {
        for (int i = 0; i < bonusResources.Count; i++)
        {
            Resource r = bonusResources[i];
            AddCheatResource(r);
        }
    }

    /// <summary>
    /// Informational types are skipped. Each resource is raised to its max and added immediately.
    /// Only non-creature resources are reported to the pool GUI.
    /// </summary>
    public void AddCheatResource(Resource bonusResource)
    {
        if (bonusResource.type.IsInformational)
            return;
        bonusResource.SetToMaximum();
        Add(bonusResource, true);
        if (!bonusResource.IsCreature())
            Game.I.resourcesPoolGui.HandleInResource(bonusResource.type, bonusResource.max);
    }

    /// <summary>
    /// Only scale types spawn gems at fromTr, which defaults to the world transform. Every type
    /// then waits for all floating pop-ups to arrive.
    /// </summary>
    public IEnumerator DirectlyAddResource(Resource bonusResource, Transform fromTr = null)
    {
        if (fromTr == null)
            fromTr = Game.I.WorldTransform;
        if (bonusResource.type.IsScale)
            Game.I.scalesHandler.GenerateGems(bonusResource.max, bonusResource.type, fromTr);
        yield return Game.I.floatingManager.floatController.WaitForAllPopUpsToArriveCO();
    }

    public IEnumerator GenerateBonusResources()
    {
        yield break;
    }

    /// <summary>
    /// Unlike CanPayFor, every entry is checked, so all the missing types can be collected. With
    /// pop on, each missing type pulses in the pool GUI and the building panel, and then one error
    /// popup lists them all.
    /// </summary>
    public bool CheckCanPayCost(List<Resource> cost, bool pop = true)
    {
        if (TConfig.I.CheatNoBuildingCosts)
            Game.I.resourcesHandler.AddCheatResources(cost);
        List<ResourceType> outTypes = new List<ResourceType>();
        for (int i = 0; i < cost.Count; i++)
        {
            Resource res = cost[i];
            if (!CanPayFor(res))
            {
                outTypes.Add(res.type);
                if (pop)
                {
                    Game.I.resourcesPoolGui.PulseError(res.type);
                    if (Game.I.buildingInfo.IsShown())
                        Game.I.buildingInfo.PulseCostResource(res);
                }
            }
        }
        bool canPay = outTypes.Count == 0;
        if (pop && !canPay)
            EH.I.Pop("noresources_specific", outTypes.ToJoinedStringGame());
        return canPay;
    }

    /// <summary>
    /// Compares currentValue, not Available, with the cap, which is recomputed for each container.
    /// For each pool resource above it, the excess is sent to the void, the coroutine waits for the
    /// pop-ups, and the cap hint is unlocked.
    /// </summary>
    public IEnumerator DissipateOverCapCO()
    {
        foreach (ResourcesContainer resourcesContainer in resourceContainers.Values)
        {
            ResourceType def = resourcesContainer.ResourceType;
            if (def.CountsAsPoolResource)
            {
                int diff = resourcesContainer.currentValue - CurrentResourceCap;
                if (diff > 0)
                {
                    Game.I.floatingManager.DissipateResourceToTheVoid(def, diff);
                    yield return Game.I.floatingManager.floatController.WaitForAllPopUpsToArriveCO();
                    Game.I.instructionsHandler.UnlockHint("Resources_Cap", false);
                }
            }
        }
    }

    /// <summary>
    /// Installs the redirect from the elder's juxtaposing trait, if there is one. It must run
    /// before the queries that follow redirects are expected to use it.
    /// </summary>
    public void InitCurrentGame()
    {
        JuxtaposingElderTrait trait;
        if (Game.I.elderDefinitionHandler.TryGetTrait(out trait))
        {
            Game.I.resourcesHandler.SetJuxtaposing(trait.FromType, trait.ToType);
        }
    }
}
