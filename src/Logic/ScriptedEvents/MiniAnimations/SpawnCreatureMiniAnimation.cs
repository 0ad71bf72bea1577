using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     Parameters for a spawn event.
/// </summary>
[System.Serializable]
public class SpawnPipParameters
{
    /// <summary>
    ///     If the creature should be spawned with a morph, this is the morph.
    /// </summary>
    public MorphDefinition morphDefinition;

    /// <summary>
    ///     If the creature to spawn is not a pip, this is the definition.
    /// </summary>
    public CreatureDefinition creatureDefinition;

    /// <summary>
    ///     If the creature should be spawned with a job, this is the job.
    /// </summary>
    public JobDefinition jobDefinition;
}

/// <summary>
///     Spawn one or more creatures for an event.
/// </summary>
public class SpawnCreatureMiniAnimation : AbstractMiniAnimation
{
    /// <summary>
    ///     Whether to add the spawned creatures to the animation targets.
    /// </summary>
    [Header("Misc")] public bool addToAnimTargets = true;

    /// <summary>
    ///     Parameters for what to spawn.
    /// </summary>
    [Header("What")] public SpawnPipParameters spawnParameters;

    /// <summary>
    ///     How many creatures to spawn.
    /// </summary>
    [Header("How many")] public int number;

    /// <summary>
    ///     Where to spawn them.
    /// </summary>
    [Header("Where")] public SpawnCreatureArea spawnCreatureArea;

    /// <summary>
    ///     Optionally, the offset (used if the spawn
    ///     area is set to use target position).
    /// </summary>
    public Vector3 targetOffset;

    /// <summary>
    ///     Should we keep the changes until the mini animation is reverted?
    /// </summary>
    public bool keepUntilRevert;

    /// <summary>
    ///     Should we keep the changes after the event appearance is closed?
    /// </summary>
    public bool keepAfterEventAppearance;

    private void OnValidate()
    {
        if (!gameObject.scene.IsValid()) return;

        if (spawnParameters != null)
        {
            if (spawnParameters.morphDefinition != null)
                name = "Spawn_" + spawnParameters.morphDefinition.name;

            if (spawnParameters.creatureDefinition != null)
                name = "Spawn_" + spawnParameters.creatureDefinition.name;

            if (spawnParameters.jobDefinition != null) name = "Spawn_" + spawnParameters.jobDefinition.name;
        }
        else
        {
            name = "SFX_NULL";
        }
    }

    //---------------------------------------------------------------------

    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        var grid = Game.I.grid;
        var delay = 1f;
        var delayDecrease = 0.5f;

        for (var i = 0; i < number; i++)
        {
            if (i > 0)
            {
                yield return new WaitForSeconds(delay);
                delay *= delayDecrease;
            }

            Creature newCreature = null;

            if (spawnParameters.morphDefinition != null)
            {
                var pip = Game.I.pipsHandler.SpawnNewPip(false);
                pip.SetMorphed(spawnParameters.morphDefinition, 0);

                if (spawnParameters.jobDefinition != null)
                    pip.SetJob(spawnParameters.jobDefinition, false, false);

                newCreature = pip;
            }
            else
            {
                newCreature = Game.I.creaturesHandler.SpawnCreature(spawnParameters.creatureDefinition, false);
            }

            //----

            var pos = Vector3.zero;

            switch (spawnCreatureArea)
            {
                case SpawnCreatureMiniAnimation.SpawnCreatureArea.Sea:
                    pos = grid.GetRandomPointAtSea();
                    break;
                case SpawnCreatureMiniAnimation.SpawnCreatureArea.ForestL:
                    pos = grid.GetRandomPointAtForestL();
                    break;
                case SpawnCreatureMiniAnimation.SpawnCreatureArea.ForestR:
                    pos = grid.GetRandomPointAtForestR();
                    break;
                case SpawnCreatureMiniAnimation.SpawnCreatureArea.TargetOffset:
                    pos = targets[0].transform.position + targetOffset;
                    break;
                case SpawnCreatureMiniAnimation.SpawnCreatureArea.AtSharedTarget:
                    pos = data.sharedTargetGO.transform.position + targetOffset;
                    break;
            }

            newCreature.SetPos(pos, false);
            newCreature.SetAnimation(AnimChoice.Idle);

            if (keepAfterEventAppearance)
                data.spawnedCreaturesToKeep.Add(newCreature);
            else if (keepUntilRevert)
                data.spawnedCreatureToDeleteAtRevert.Add(newCreature);
            else
                data.spawnedCreaturesToDeleteAtEnd.Add(newCreature);

            if (addToAnimTargets)
            {
                data.selectedCreatures.Add(newCreature);
                data.currentTargets.Add(newCreature);
            }
        }
    }

    public enum SpawnCreatureArea
    {
        Sea,
        ForestL,
        ForestR,
        TargetOffset,
        AtSharedTarget
    }
}
