/*
 * Keeps the loaded creature and building special state definitions in static lists and provides
 * lookups by name or ID. It also holds inspector references to commonly used states. LoadDataCO
 * must finish before any lookup runs, since every getter reads those lists directly. Each lookup
 * scans its list in order and returns the first match, or null when nothing matches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpecialStatesHandler : MonoBehaviour
{
    public BuildingSpecialStateDefinition AbandonedBSS;
    public BuildingSpecialStateDefinition OffSeasonBSS;
    public BuildingSpecialStateDefinition UnreachableBSS;

    public CreatureSpecialStateDefinition HomelessCSS;
    public CreatureSpecialStateDefinition SettlingCSS;
    public CreatureSpecialStateDefinition HungryCSS;
    public CreatureSpecialStateDefinition HungryStunnedCSS;
    public CreatureSpecialStateDefinition ChildCSS;

    /// <summary>
    /// Static, so every handler instance shares the same loaded definitions.
    /// </summary>
    private static List<CreatureSpecialStateDefinition> cssDefs;
    private static List<BuildingSpecialStateDefinition> bssDefs;


    public static IEnumerator LoadDataCO()
    {
        // Creature states load fully before building states, and each list is stored only after
        // its loader coroutine completes.
        Pointer<List<CreatureSpecialStateDefinition>> ptrCss = new Pointer<List<CreatureSpecialStateDefinition>>();
        yield return DataLoader.LoadAllCreatureSpecialStateDefinitionsCO(ptrCss);
        SpecialStatesHandler.cssDefs = ptrCss.reference;
        Pointer<List<BuildingSpecialStateDefinition>> ptrBss = new Pointer<List<BuildingSpecialStateDefinition>>();
        yield return DataLoader.LoadAllBuildingSpecialStateDefinitionsCO(ptrBss);
        SpecialStatesHandler.bssDefs = ptrBss.reference;
    }

    public void Initialise()
    {
    }

    /// <summary>
    /// Returns the shared list itself, so changes made by callers affect all later lookups.
    /// </summary>
    public List<CreatureSpecialStateDefinition> GetAllCSSDefinitions()
    {
        return cssDefs;
    }

    public CreatureSpecialStateDefinition GetCSSByName(string name)
    {
        // Names are compared exactly, and the first definition with that name wins.
        foreach (CreatureSpecialStateDefinition cssd in cssDefs)
        {
            if (cssd.name == name)
            {
                return cssd;
            }
        }
        return null;
    }

    public CreatureSpecialStateDefinition GetCSSByDefID(int defId)
    {
        for (int i = 0; i < cssDefs.Count; i++)
        {
            CreatureSpecialStateDefinition def = cssDefs[i];
            if (def.ID == defId)
            {
                return def;
            }
        }
        return null;
    }

    public List<BuildingSpecialStateDefinition> GetAllBSSDefinitions()
    {
        return bssDefs;
    }

    public BuildingSpecialStateDefinition GetBSSByName(string name)
    {
        for (int i = 0; i < bssDefs.Count; i++)
        {
            BuildingSpecialStateDefinition bss = bssDefs[i];
            if (bss.name == name)
            {
                return bss;
            }
        }
        return null;
    }

    public BuildingSpecialStateDefinition GetBSSByDefID(int defID)
    {
        for (int i = 0; i < bssDefs.Count; i++)
        {
            BuildingSpecialStateDefinition def = bssDefs[i];
            if (def.ID == defID)
            {
                return def;
            }
        }
        return null;
    }

    public CreatureSpecialStateDefinition GetHungryCSS()
    {
        // Each call has an even chance of returning the stunned or the plain hungry state.
        if (CRandom.I.RollControlled(0.5f))
        {
            return HungryStunnedCSS;
        }
        return HungryCSS;
    }
}
