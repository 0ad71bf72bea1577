/*
 * Defines a resource kind as a game definition. Its flags and production type classify it, and its
 * trait list holds a class trait first and an optional subclass trait second. Tag traits link
 * specific resources to the trait or class resources that stand for them, and static helpers
 * expand those placeholders into the specific types. Naming, pool membership, food checks and
 * expansion read game-wide state through Game.I.
 */
using System.Collections.Generic;
using Cat;
using Cat.Localization;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class ResourceType : GameElementDefinition
{
    /// <summary>
    /// Delegates to the resources handler; the out value is only meaningful when this returns true.
    /// </summary>
    public bool TryGetJuxtaposing(out ResourceType replacingType)
    {
	return Game.I.resourcesHandler.HasJuxtaposing(this, out replacingType);	
    }

    /// <summary>
    /// Without the Desert expansion the type is always returned unchanged. With it, the handler's
    /// replacement is used if one exists, otherwise this type.
    /// </summary>
    public ResourceType Juxtaposing()
    {
	if (!ExpansionChecker.HasExpansion(GameExpansion.Desert))
	{
	    return this;
	}
	
	ResourceType juxtaposed;
	if (TryGetJuxtaposing(out juxtaposed))
	{
	    return juxtaposed;
	}
	return this;
    }
    
    public class SaveData
    {
	public int[] juxtaposingAsRes = new int[1];
    }
    public Sprite sprite;
    public int Tier;    
    public ResourceTrait[] traits;
    public int orderInClass;
    public float ActionValue = 1;
    public ProductionType productionType;
    [Header("Trait")] public TraitDefinition TraitDef;
    public bool IsTerrainTrait;
    public bool IsInformational;
    public bool IsWildCreature;
    public bool IsDepletionReserve;
    public bool IsTrait;
    public bool IsClass;
    public bool IsAction;
    public bool IsScience;
    public bool isInternal;
    
    public bool IsTool;
    /// <summary>
    /// Lazily filled by SpecificResources and not serialized, so it is never saved with the asset.
    /// </summary>
    [System.NonSerialized]
    List<ResourceType> cache_SpecificResources;
    [System.NonSerialized]
    bool checkedSpecificResources = false;
    public CreatureDefinition RelatedCreatureDefinition;

    /// <summary>
    /// Walks backwards so RemoveAt(i) never shifts entries still to be visited, and the specific
    /// types appended at the end are not expanded again. For example, [A, Class] becomes [A,
    /// specifics of Class]. Null entries are logged and left in place.
    /// </summary>
    public static void ExpandResources(List<ResourceType> resourceTypes)
    {
	for(int i=resourceTypes.Count-1;i>=0;i--)
	{
	    ResourceType type = resourceTypes[i];
	    if (type == null) 
		Debug.LogError("Found a NULL resource while expanding. Should not happen!");
	    else if (type.IsTraitOrClass)
	    {
		List<ResourceType> specificResources = type.SpecificResources;
		resourceTypes.AddRange(specificResources);
		resourceTypes.RemoveAt(i);
	    }
	}
    }
    
    /// <summary>
    /// These lists hold the results for the IntoCache methods. Each call clears and refills the
    /// same list, so a returned list is overwritten by the next call and must be copied if it has
    /// to be kept.
    /// </summary>
    static List<Resource> expandResourcesCache = new List<Resource>();
    static List<ResourceType> expandTypesCache = new List<ResourceType>();
    public static List<Resource> ExpandResourcesIntoCache(Resource[] inResources)
    {
	expandResourcesCache.Clear();
	ExpandResourcesInto(inResources, expandResourcesCache);
	return expandResourcesCache;
    }
    /// <summary>
    /// Appends to outResources without clearing it and reads the inputs last to first, so output
    /// order is reversed. Each specific type gets a new Resource carrying the placeholder entry's
    /// max, while other resources are added as the same instance.
    /// </summary>
    public static void ExpandResourcesInto(Resource[] inResources, List<Resource> outResources)
    {
	for(int i=inResources.Length-1;i>=0;i--)
	{
	    Resource resource = inResources[i];
	    if (resource == null) 
	    {
		Debug.LogError("Found a NULL resource while expanding. Should not happen!");
	    }
	    else if (resource.type.IsTraitOrClass)
	    {
		foreach(ResourceType r in resource.type.SpecificResources)
		{
		    outResources.Add(new Resource(r, resource.max));
		}
	    }
	    else
	    {
		outResources.Add(resource);
	    }
	}
    }
    public static List<ResourceType> ExpandTypesIntoCache(ResourceType[] inTypes)
    {
	expandTypesCache.Clear();
	ExpandTypesInto(inTypes, expandTypesCache);
	return expandTypesCache;
    }
    public static void ExpandTypesInto(ResourceType[] inResTypes, List<ResourceType> outTypes)
    {
	for(int i=inResTypes.Length-1;i>=0;i--)
	{
	    ExpandTypeInto(inResTypes[i], outTypes);
	}
    }
    /// <summary>
    /// Shares expandTypesCache with ExpandTypesIntoCache, so calling either one discards the
    /// other's earlier result.
    /// </summary>
    public static List<ResourceType> ExpandTypeIntoCache(ResourceType inType)
    {
	expandTypesCache.Clear();
	ExpandTypeInto(inType, expandTypesCache);
	return expandTypesCache;
    }
    public static void ExpandTypeInto(ResourceType inResType, List<ResourceType> outTypes)
    {
	if (inResType == null)
	{
	    Debug.LogError("Found a NULL resource while expanding. Should not happen!");
	}
	else if (inResType.IsTraitOrClass)
	{
	    foreach(ResourceType r in inResType.SpecificResources)
	    {
		outTypes.Add(r);
	    }
	}
	else
	{
	    outTypes.Add(inResType);
	}
    }
    
    public override GameDefinitionType DefType => GameDefinitionType.ResourceType;
    public override Sprite SpecificIcon => sprite;

    public override string ToString()
    {
        return name;
    }

    public override bool EncounteredWhenUnlocked => false;
    public override bool KnownWhenUnlocked => false;

    public bool IsProduct => productionType == ProductionType.Products;
    public bool IsCreature => productionType == ProductionType.Creatures;
    public bool IsMachine => productionType == ProductionType.Machines;
    public bool IsScale => productionType == ProductionType.Scales;
    public bool IsElderTrait => productionType == ProductionType.ElderTraits;
    public bool IsTraitOrClass => IsTrait || IsClass;
    public bool IsPip => IsAction;
    /// <summary>
    /// Stored in the per-type resource container's save data, so the flag belongs to the save
    /// rather than to the asset.
    /// </summary>
    public bool DisabledAsFood_Pips
    {
	get => Game.I.resourcesHandler.GetResourceContainer(this).saveData.DisabledAsFood;
	set => Game.I.resourcesHandler.GetResourceContainer(this).saveData.DisabledAsFood = value; 
    }
    public bool DisabledAsFood_Creatures
    {
	get => Game.I.resourcesHandler.GetResourceContainer(this).saveData.DisabledAsFood_Creatures;
	set => Game.I.resourcesHandler.GetResourceContainer(this).saveData.DisabledAsFood_Creatures = value; 
    }

    public int MaxAsFood => 0;

    public bool IsGoods() => IsProduct && !IsScience;
    
    protected override string TextSuffix => "r_";

    protected override TraitDefinition[] DefaultTraits => traits;

    /// <summary>
    /// Computed once as every resource type whose own trait list holds a ResourceTagTrait pointing
    /// at this type. It is empty when none match. Types the handler gains later are not picked up,
    /// because the checked flag stays set.
    /// </summary>
    public List<ResourceType> SpecificResources
    {
	get
	{
	    if (!checkedSpecificResources)
	    {
		cache_SpecificResources = new List<ResourceType>();
		List<ResourceType> all = Game.I.resourcesHandler.GetAllResourceTypes();
		for (int i = 0; i < all.Count; i++)
		{
		    ResourceType r = all[i];
		    if (r.HasTagResource(this))
		    {
			cache_SpecificResources.Add(r);
		    }
		}
		checkedSpecificResources = true;
	    }
	    return cache_SpecificResources;
	}
    }
    
    public bool CountsAsPoolResource
    {
	get
	{
	    // GetClassTrait runs first, so a type with an empty trait list throws here before any flag
	    // is checked.
	    if (GetClassTrait().internalOnly)
	    {
		return false;
	    }
	    if (IsScience)
	    {
		return false;
	    }
	    if (IsScale && !ResourcesPoolGui.SCALES_SHOWN_IN_POOL)
	    {
		return false;
	    }
	    if (IsAction)
	    {
		return false;
	    }
	    if (IsElderTrait)
	    {
		return false;
	    }
	    if (IsInformational)
	    {
		return false;
	    }
	    if (isInternal)
	    {
		return false;
	    }
	    if (IsCreature)
	    {
		return false;
	    }
	    return true;
	}
    }
    bool HasTagResource(ResourceType tagRes)
    {
	foreach(TraitDefinition trait in DefaultTraits)
	{
	    ResourceTagTrait tagTrait = trait as ResourceTagTrait;
	    if (tagTrait != null && tagTrait.RelatedTagResource == tagRes)
	    {
		return true;
	    }
	}
	return false;
    }

    /// <summary>
    /// Passes the value through each dynamic trait in list order, each one receiving the previous
    /// output. Without dynamic traits, the input comes back unchanged.
    /// </summary>
    public float FilterOutputValue(float tmpValue)
    {
	if (HasDynTraits)
	{
	    if (VERBOSE_DYNTRAITS)
	    {
		Debug.LogError($"FILTERING with {DynamicTraits.Pairs.Count} traits for {name}");
		Debug.LogError($"The SaveGameData has {Game.I.SaveGameData.GameDefsData.GetDynamicTraits(this).Pairs.Count}");
		Cat.Debug.LogError($"HASH for local {DynamicTraits.GetHashCode()} SAVED {Game.I.SaveGameData.GameDefsData.GetDynamicTraits(this).GetHashCode()}");
	    }
	    for(int i=0;i<DynamicTraits.Pairs.Count;i++)
	    {
		tmpValue = DynamicTraits.Pairs[i].ptr.FilterOutputValue(tmpValue);
	    }
	}
	return tmpValue;
    }

    protected override void SetEncountered_Inner()
    {
	if (HasDynTraits)
	{
	    for(int i=0;i<DynamicTraits.Pairs.Count;i++)
	    {
		DynamicTraits.Pairs[i].ptr.trait.SetEncountered();
	    }
	}
    }

    public CreatureDefinition GetRelatedCreatureDefinition()
    {
	return RelatedCreatureDefinition;
    }
    
    
    /// <summary>
    /// The class trait is the first entry. SubclassTrait reads the second and throws when there are
    /// fewer than two.
    /// </summary>
    public ResourceTrait GetClassTrait()
    {
	if (traits.Length == 0)
	{
	    throw new System.Exception(name + " has zero class traits!");
	}
	return traits[0];
    }
    public ResourceTrait SubclassTrait
    {
	get 
	{
	    if (traits.Length < 2)
	    {
		throw new System.Exception(name + " has no sub-class trait!");
	    }
	    return traits[1];
	}
    }

    
    [Header("Localization")]
    public bool localizeAsPlusScale;
    public ScaleDefinition RelatedScaleDef;
    /// <summary>
    /// Scale resources take their name from the related scale definition: "s_plus_" or "s_minus_"
    /// plus its name, chosen by localizeAsPlusScale. RelatedScaleDef must therefore be set for
    /// scale types.
    /// </summary>
    public override string CreatePrettyName()
    {
	if (IsScale)
	{
	    if (localizeAsPlusScale)
	    {
		return LocalizationEngine.GetText("s_plus_" + RelatedScaleDef.Name);
	    }
	    return LocalizationEngine.GetText("s_minus_" + RelatedScaleDef.Name);
	}
	return base.CreatePrettyName();
    }
    public string GetPrettyNameRes(bool usePlural)
    {
	if (!usePlural)
	{
	    return GetPrettyName();
	}
	return GetPrettyName_Plural();
    }

    /// <summary>
    /// Scales reuse the same keys as the singular form. Other types use "pl_" plus the localization
    /// key, capitalized and coloured as a resource name.
    /// </summary>
    public string GetPrettyName_Plural()
    {
	if (IsScale)
	{
	    if (localizeAsPlusScale)
	    {
		return LocalizationEngine.GetText("s_plus_" + RelatedScaleDef.Name);
	    }
	    return LocalizationEngine.GetText("s_minus_" + RelatedScaleDef.Name);
	}
	return StringUtilities.Capitalize(LocalizationEngine.GetText("pl_" + LocKey)).Colorize(GameDefinitionType.ResourceType);
    }
    
    /// <summary>
    /// Returns true at the first match. After the save-data flags, it looks for an Eats trait among
    /// the basic race's dynamic traits whose target food type has this ID, then for any of the
    /// handler's food traits on this type.
    /// </summary>
    public bool IsPipFood()
    {
	if (DisabledAsFood_Pips ||DisabledAsFood_Creatures)
	{
	    return true;
	}
	if (Game.I.BasicRace.HasDynTraits)
	{
	    foreach(DynamicTraits.TraitPair p in Game.I.BasicRace.DynamicTraits.Pairs)
	    {
		Eats_CreatureTrait eatingTrait = p.ptr.trait as Eats_CreatureTrait;
		if (eatingTrait != null)
		{
		    ResourceType tFT = eatingTrait.TargetFoodResType(p.ptr.parameters);
		    if (tFT.ID == ID)
		    {
			return true;
		    }
		}
	    }
	}
	for(int i=0;i<Game.I.resourcesHandler.foodTraits.Length;i++)
	{
	    TraitDefinition food = Game.I.resourcesHandler.foodTraits[i];
	    if (HasTrait(food))
	    {
		return true;
	    }
	}
	return false;
    }


    /// <summary>
    /// Creature resources show their creature's description, so RelatedCreatureDefinition must be
    /// set for them.
    /// </summary>
    public override string GetDescription()
    {
	if (IsCreature)
	{
	    return RelatedCreatureDefinition.GetDescription();
	}
	return base.GetDescription();
    }
}
