/*
 * Selects creatures by spawning new ones of creatureDefinition, so availability always passes and
 * there are no initial targets to check.
 */
using System.Collections.Generic;

/// <summary>
/// Selects creatures of creatureDefinition spawned for the event
/// </summary>
public class NewCreatureEventSelector : CreatureEventSelector
{
    public CreatureDefinition creatureDefinition;

    public override bool CheckSelectionAvailable(out string error)
    {
        // always ok to spawn more creatures
        error = string.Empty;
        return true;
    }

    protected override List<Creature> GetInitialConditionTargets()
    {
        // nothing, as we're spawning new
        return new List<Creature>();
    }

    protected override List<Creature> SelectInternal(bool checkOnly)
    {
        List<Creature> creatures = new List<Creature>();
        // A check run spawns nothing and returns an empty list.
        if (checkOnly)
        {
            return creatures;
        }

        // Spawns ActualSelectionN(SelectionThreat) creatures; a null spawn is skipped, so fewer
        // creatures may come back.
        for (int i = 0; i < ActualSelectionN(SelectionThreat); i++)
        {
            Creature creature = Game.I.creaturesHandler.SpawnCreature(creatureDefinition, false);
            if (creature != null) creatures.Add(creature);
        }

        return creatures;
    }

    public override string GetFiltersText(bool plural = false)
    {
        // The leading space lets the name follow the preceding text.
        return creatureDefinition == null ? string.Empty : " " + creatureDefinition.GetPrettyName(false);
    }
}
