/*
 * Copies a creature's state into plain fields and arrays for saving, and later sets it back on a
 * newly spawned creature. SetValues fills defID, isMale and OffVillage, but GetValues never reads
 * them. SetValues also writes several ids into the creature's own saveData before taking that
 * saveData as its own.
 */
using System;
using UnityEngine;

// What a loaded creature brings to its spawning (CreaturesHandler.SpawnLoadedCreature), and the rest of its saved state:
// one per creature in the game save (CreaturesHandlerData), set back on the spawned creature by GetValues.
[Serializable]
public class CreatureData
{
    public bool isMale;
    public bool OffVillage;

    public int defID;
    public int UID;
    public string ownName;
    public bool dead;
    public int colorIndex;
    public int hairIndex;
    public int homeBuildingUID;
    public int[] specialStateDefIDs = new int[0];
    public int[] specialStateTurns = new int[0];
    public string dynamicTraits;
    public CreatureSaveData saveData = new CreatureSaveData();

    public void SetValues(Creature c)
    {
        defID = c.definition.ID;
        UID = c.UID;
        isMale = c.isMale;
        OffVillage = !c.InVillage;
        ownName = c.ownName;
        dead = c.IsDead();
        // 0 stands for no home, and GetValues looks a home up only when this is non-zero.
        homeBuildingUID = c.homeBuilding != null ? c.homeBuilding.saveData.UID : 0;

        var pip = c as Pipo;
        if (pip != null)
        {
            colorIndex = pip.pipColorIndex;
            hairIndex = pip.pipHairIndex;
            // These ids go into the creature's own saveData, with 0 for a missing definition,
            // before that saveData is taken at the end of the method. GetValues skips any id that
            // is not above 0.
            c.saveData.classID = pip.ClassDefinition != null ? pip.ClassDefinition.ID : 0;
            c.saveData.raceID = pip.RaceDefinition != null ? pip.RaceDefinition.ID : 0;
            c.saveData.jobID = pip.jobDefinition != null ? pip.jobDefinition.ID : 0;
            c.saveData.vipID = pip.VipDefinition != null ? pip.VipDefinition.ID : 0;
        }
        c.saveData.VillagePos = c.GetVillagePos(true);

        // Two parallel arrays with one entry per special state: the definition id and its
        // remaining turns sit at the same index.
        specialStateDefIDs = new int[c.SpecialStatesNumber];
        specialStateTurns = new int[c.SpecialStatesNumber];
        for (int i = 0; i < c.SpecialStatesNumber; i++)
        {
            specialStateDefIDs[i] = c.GetSpecialState(i).cssDef.ID;
            specialStateTurns[i] = c.GetSpecialState(i).RemainingTurns;
        }
        dynamicTraits = c.DynamicTraits.JSON;
        saveData = c.saveData;
    }

    public void GetValues(Creature c, MapController mapController, BuildingsHandler buildingsHandler)
    {
        c.UID = UID;
        c.SetCreatureName(ownName ?? string.Empty);

        var pip = c as Pipo;
        if (pip != null)
        {
            pip.ForceColor(colorIndex);
            pip.ForceHair(hairIndex);
            if (saveData.raceID > 0) pip.SetRace(DefinitionsHelper.GetDefinitionByID<RaceDefinition>(saveData.raceID));
            if (saveData.classID > 0) pip.SetClass(DefinitionsHelper.GetDefinitionByID<ClassDefinition>(saveData.classID), null, true);
            if (saveData.jobID > 0) pip.SetJob(DefinitionsHelper.GetDefinitionByID<JobDefinition>(saveData.jobID), false, true);
            if (saveData.vipID > 0) pip.SetVIP(DefinitionsHelper.GetDefinitionByID<VipDefinition>(saveData.vipID));
        }

        c.saveData = saveData;
        c.SetVillagePos(saveData.VillagePos);
        // The loop runs over the id array and reads the turns array at the same index, so both
        // must have the same length, as SetValues makes them.
        for (int i = 0; i < specialStateDefIDs.Length; i++)
        {
            c.AddSpecialState(Game.I.specialStatesHandler.GetCSSByDefID(specialStateDefIDs[i]), specialStateTurns[i], false, false, true);
        }
        c.DynamicTraits = new DynamicTraits { JSON = dynamicTraits };

        // A negative homeTerrainId means no home terrain.
        if (saveData.homeTerrainId >= 0)
        {
            mapController.GetTerrain(saveData.homeTerrainId).SetAsHomeForCreature(c, false);
        }
        if (homeBuildingUID != 0)
        {
            // The home is found by UID among all buildings. If none matches, or the match is not a
            // BuildingDwelling, the code only logs a warning and leaves the creature without that
            // home.
            var home = buildingsHandler.AllBuildings().Find(b => b.saveData.UID == homeBuildingUID) as BuildingDwelling;
            if (home != null) home.SetAsHomeFor(c, false, false, false);
            else Debug.LogWarning($"Home {homeBuildingUID} of {ownName} not found");
        }
        // Death is set last, after the name, traits and homes are in place.
        if (dead)
        {
            c.SetState(CreatureState.Dead);
        }
    }
}
