/*
 * Saving runs SetValues then Save, which writes a count under creature_number and each record
 * under the prefix plus its index. Loading runs Load, then the GetValues coroutine, which spawns
 * each record by defID, applies its values and finally refreshes every creature.
 */
using System.Collections;
using UnityEngine;

// The saved creatures of the game: one CreatureData each, spawned again on load and given back their state.
public class CreaturesHandlerData : AbstractSaveData
{
    const string prefix = "cr";

    public int nCreatures;
    public CreatureData[] creaturesData;
    public bool _childWasSeen;

    public void SetValues(CreaturesHandler controller)
    {
        // Null entries are dropped, so nCreatures and the indexes count only the creatures that
        // are present.
        var creatures = controller.GetAllCreatures().FindAll(c => c != null);
        nCreatures = creatures.Count;
        creaturesData = new CreatureData[nCreatures];
        for (int i = 0; i < nCreatures; i++)
        {
            creaturesData[i] = new CreatureData();
            creaturesData[i].SetValues(creatures[i]);
        }
        _childWasSeen = controller._childWasSeen;
    }

    public IEnumerator GetValues(CreaturesHandler controller, MapController mapController, BuildingsHandler buildingsHandler)
    {
        for (int i = 0; i < nCreatures; i++)
        {
            CreatureData data = creaturesData[i];
            Creature creature = controller.SpawnLoadedCreature(data.defID, true, data);
            // A record whose definition can't be spawned is logged and skipped, and the loop goes
            // on with the next one.
            if (creature == null)
            {
                Debug.LogError($"Creature with def id {data.defID} unavailable. Could not load it");
                continue;
            }
            data.GetValues(creature, mapController, buildingsHandler);
            // Yields to the next frame only when CheckFrameElapsed returns true, so a long load is
            // split across frames.
            if (mapController.CheckFrameElapsed())
                yield return null;
        }
        controller._childWasSeen = _childWasSeen;

        // The refresh runs only after every record has been applied, and it covers all creatures
        // the controller holds.
        foreach (Creature creature in controller.GetAllCreatures())
        {
            creature.RefreshAfterLoad();
        }
    }

    public void Save()
    {
        SS.SetInt("creature_number", nCreatures);
        for (int i = 0; i < nCreatures; i++)
            SS.SetSerialized($"{prefix}{i}", creaturesData[i]);
        SS.SetBool("_childWasSeen", _childWasSeen);
    }

    public void Load()
    {
        nCreatures = SS.GetInt("creature_number");
        creaturesData = new CreatureData[nCreatures];
        for (int i = 0; i < nCreatures; i++)
            creaturesData[i] = SS.GetSerializedOrNew<CreatureData>($"{prefix}{i}");
        _childWasSeen = SS.GetBool("_childWasSeen", false);
    }
}
