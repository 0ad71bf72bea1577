/*
 * Holds every elder definition and the currently selected one. InitialiseCO loads the definitions
 * once into a static list sorted by sorting. Selecting an elder pushes its traits into PConfig
 * and, for a new game, also applies its grid size and starting view centre. When
 * TConfig.I.overridenElder is set, it replaces whatever is selected or requested. The trait
 * queries scan the selected elder's trait list by type. Extra per-elder save data lives in a
 * dictionary keyed by elder ID and is created on demand.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ElderDefinitionHandler : MonoSingleton<ElderDefinitionHandler>
{
    /// <summary>
    /// Static, so every instance shares it. It stays null until InitialiseCO finishes, and the
    /// Find-based lookups would throw a NullReferenceException before then.
    /// </summary>
    private static List<ElderDefinition> allElderDefinitions;

    private ElderDefinition selectedElderDefinition;
    public Dictionary<int, ElderDefinition.SaveData> additionalElderDefData = new Dictionary<int, ElderDefinition.SaveData>();
    /// <summary>
    /// The first access for an elder ID adds an empty SaveData entry. TryAdd leaves an existing
    /// entry alone, so callers always get the same non-null object for that elder.
    /// </summary>
    public ElderDefinition.SaveData AdditionalSavedDataForCurrent
    {
        get
        {
            if (additionalElderDefData == null)
                additionalElderDefData = new();
            int currentElderId = Game.I.elderDefinitionHandler.GetCurrentElderDefinition().ID;
            additionalElderDefData.TryAdd(currentElderId, new());
            return additionalElderDefData[currentElderId];
        }
    }

    /// <summary>
    /// Awake selects the configured default elder directly, so it does not need allElderDefinitions
    /// to be loaded.
    /// </summary>
    public void Awake()
    {
        LoadDefaultElder();
    }

    /// <summary>
    /// Coroutine: the loader fills the Pointer holder, then the list is stored and sorted in place
    /// by each definition's sorting value.
    /// </summary>
    public static IEnumerator InitialiseCO()
    {
        Pointer<List<ElderDefinition>> reff = new Pointer<List<ElderDefinition>>();
        yield return DataLoader.LoadAllElderDefinitionsCO(reff, false, false);
        allElderDefinitions = reff.reference;

        allElderDefinitions.SortBy(x => x.sorting);
    }

    public List<ElderDefinition> GetAllElderDefinitions()
    {
        return allElderDefinitions;
    }

    public void LoadDefaultElder()
    {
        SetElderDefinition(GConfig.I.defaultElderDefinition);
    }

    public ElderDefinition GetElderDefinitionByName(string elderDefinitionName)
    {
        // Find returns the first definition with that name, or null when none matches.
        return allElderDefinitions.Find(x => x.name == elderDefinitionName);
    }

    public ElderDefinition GetElderDefinitionByID(int defId)
    {
        return allElderDefinitions.Find(x => x.ID == defId);
    }

    /// <summary>
    /// An unknown name logs an error and falls back to the default elder instead of leaving the
    /// selection unchanged.
    /// </summary>
    public void SetElderDefinitionByName(string elderDefinitionName)
    {
        if (GetElderDefinitionByName(elderDefinitionName) == null)
        {
            Debug.LogError($"Could not find Elder with name {elderDefinitionName}. Choosing the default one.");
            LoadDefaultElder();
            return;
        }
        SetElderDefinition(allElderDefinitions.Find(x => x.name == elderDefinitionName));
    }

    /// <summary>
    /// The TConfig override wins over the argument. Only when selectAtNewGame is true are the
    /// elder's grid size and view centre applied.
    /// </summary>
    public void SetElderDefinition(ElderDefinition newElderDefinition, bool selectAtNewGame = false)
    {
        if (TConfig.I.overridenElder != null)
        {
            newElderDefinition = TConfig.I.overridenElder;
        }
        selectedElderDefinition = newElderDefinition;
        PConfig.I.SetElderTraits(newElderDefinition.elderTraits);
        if (selectAtNewGame)
        {
            Game.I.grid.gridSizeX = selectedElderDefinition.DefaultDetails.GridSizeX;
            Game.I.grid.gridSizeY = selectedElderDefinition.DefaultDetails.GridSizeY;
            CameraZoomer.I.ViewCenter = new Vector2Int(selectedElderDefinition.DefaultDetails.ViewCenterStartX, selectedElderDefinition.DefaultDetails.ViewCenterStartY);
            Cat.Debug.LogError($"Set grid size from elder: {Game.I.grid.gridSizeX}x{Game.I.grid.gridSizeY}");
            Cat.Debug.LogError($"Set ViewCenter from elder: {CameraZoomer.I.ViewCenter}");
        }
    }

    /// <summary>
    /// Has a side effect: an active override is written into selectedElderDefinition. Trait queries
    /// called afterwards then see the override too.
    /// </summary>
    public ElderDefinition GetCurrentElderDefinition()
    {
        if (TConfig.I.overridenElder != null)
        {
            selectedElderDefinition = TConfig.I.overridenElder;
        }
        return selectedElderDefinition;
    }

    public ElderDefinition GetDefaultElder()
    {
        if (TConfig.I.overridenElder != null)
        {
            return TConfig.I.overridenElder;
        }
        return GConfig.I.defaultElderDefinition;
    }


    /// <summary>
    /// Lazy: traits are read from selectedElderDefinition as enumeration proceeds, with no override
    /// check of its own.
    /// </summary>
    public IEnumerable<T> GetTraits<T>()
    {
        foreach (var t in selectedElderDefinition.elderTraits.traits)
        {
            if (t is T)
            {
                yield return (T)(object)t;
            }
        }
    }

    private List<TraitDefinition> selectedTraitsCache = new List<TraitDefinition>();

    /// <summary>
    /// Returns the shared selectedTraitsCache, which the next call clears and refills. Callers must
    /// not keep the list or call this again while iterating it.
    /// </summary>
    public List<TraitDefinition> GetTraitsFast<T>()
    {
        selectedTraitsCache.Clear();
        foreach (TraitDefinition t in selectedElderDefinition.elderTraits.traits)
        {
            if (t is T)
            {
                selectedTraitsCache.Add(t);
            }
        }
        return selectedTraitsCache;
    }

    /// <summary>
    /// Returns the first trait castable to T. outTr is null and the result false when the elder has
    /// none.
    /// </summary>
    public bool TryGetTrait<T>(out T outTr) where T : class
    {
        foreach (TraitDefinition t in selectedElderDefinition.elderTraits.traits)
        {
            T castT = t as T;
            {
                if (castT != null)
                {
                    outTr = castT;
                    return true;
                }
            }
        }

        outTr = null;
        return false;
    }
    /// <summary>
    /// Iterates the shared list from GetTraitsFast, so the current elder is scanned for a
    /// CustomElderTrait with this tag.
    /// </summary>
    public bool HasCustomTrait(CustomElderTraitTag trTag)
    {
        foreach (CustomElderTrait t in Game.I.elderDefinitionHandler.GetTraitsFast<CustomElderTrait>())
        {
            if (t.customTag == trTag)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Compares the stored int ID with the ElderID enum's numeric value.
    /// </summary>
    public bool IsCurrent(ElderID id)
    {
        return GetCurrentElderDefinition().ID == (int)id;
    }
}
