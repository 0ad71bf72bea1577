/*
 * Loads every mechanic definition once, sorts them by AutoSort, and indexes them by name without
 * "Mechanic_", so callers look up, check and unlock mechanics by their short name. InitialiseCO
 * must complete first, or the lookups see empty collections. The memory counts consider only
 * definitions that can be unlocked, match the expansions and come from a unique version no later
 * than the running one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The game's mechanics (the unlockable memories): loaded once before the scenes wake, looked up by name, unlocked
public class MechanicsHandler : MonoSingleton<MechanicsHandler>
{
    private static List<MechanicDefinition> allMechanicDefs = new List<MechanicDefinition>();
    private static Dictionary<string, MechanicDefinition> mechanicsByName = new Dictionary<string, MechanicDefinition>();

    public static IEnumerator InitialiseCO()
    {
        Pointer<List<MechanicDefinition>> reff = new Pointer<List<MechanicDefinition>>();
        yield return DataLoader.LoadAllMechanicsDefinitionsCO(reff, false, false);
        allMechanicDefs = reff.reference;
        allMechanicDefs.SortBy(x => x.AutoSort);

        mechanicsByName = new Dictionary<string, MechanicDefinition>();
        foreach (var md in allMechanicDefs)
            mechanicsByName[md.name.Replace("Mechanic_", "")] = md;
    }

    public List<MechanicDefinition> GetAllMechanicDefs()
    {
        return allMechanicDefs;
    }

    public bool HasMechanicNamed(string mechanicName)
    {
        return mechanicsByName.ContainsKey(mechanicName);
    }

    public MechanicDefinition GetMechanicDef(string mechanicName)
    {
        if (mechanicsByName.TryGetValue(mechanicName, out var md))
            return md;
        Debug.LogWarning("No mechanic named " + mechanicName);
        return null;
    }

    public void Unlock(string mechanicName)
    {
        var md = GetMechanicDef(mechanicName);
        if (md != null)
            Unlock(md);
    }

    public void Unlock(MechanicDefinition md)
    {
        // SetUnlocked runs only for a mechanic not yet unlocked, so unlocking twice does nothing
        // more.
        if (!md.IsUnlocked())
            md.SetUnlocked();
    }

    // A mechanic the game doesn't have answers ifMissing
    public bool HasUnlocked(string mechanicName, bool ifMissing = true)
    {
        if (!mechanicsByName.TryGetValue(mechanicName, out var md))
            return ifMissing;
        return HasUnlocked(md);
    }

    public bool HasUnlocked(MechanicDefinition md)
    {
        return md.IsUnlocked();
    }

    public bool IsUniqueVersionAvailable(MechanicDefinition md)
    {
        // A definition whose FromUniqueVersion equals the running version counts as available.
        return md.FromUniqueVersion <= VersionChecker.UNIQUE_VERSION;
    }

    public int TotalUnlockableMemories()
    {
        return allMechanicDefs.Count(md => md.CanBeUnlocked && md.MatchesExpansions && IsUniqueVersionAvailable(md));
    }

    public int CurrentUnlockedMemories()
    {
        // The same filter as TotalUnlockableMemories plus IsUnlocked, so at any moment it is at
        // most that total.
        return allMechanicDefs.Count(md => md.CanBeUnlocked && md.MatchesExpansions && IsUniqueVersionAvailable(md) && md.IsUnlocked());
    }
}
