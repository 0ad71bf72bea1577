/*
 * Shared state for one start-sequence animation run: its targets, its selected creatures and
 * buildings, and lists of spawned creatures, effects and sounds kept for later cleanup or revert.
 * PlaySFX plays a clip and records it in one of the two stop lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class SSGAData
{
    /// <summary>
    /// These three lists and the last three start null and must be assigned before use; the other
    /// lists start empty.
    /// </summary>
    public List<GameWorldElement> currentTargets;
    public List<Creature> selectedCreatures;
    public List<Building> selectedBuildings;

    public GameObject sharedTargetGO;
    public OutStructure sharedOutStructure;
    public List<VisualResource> targetResources = new List<VisualResource>();
    public List<Creature> spawnedCreaturesToDeleteAtEnd = new List<Creature>();
    public List<GameObject> spawnedFXsToDeleteAtEndOfAppearance = new List<GameObject>();
    public List<AudioClip> playedSFXToStop = new List<AudioClip>();
    public List<AudioClip> playedSFXToStopAtRevert = new List<AudioClip>();
    public List<GameObject> spawnedFXToDeleteAtRevert = new List<GameObject>();
    public List<Creature> spawnedCreatureToDeleteAtRevert = new List<Creature>();
    public List<Creature> spawnedCreaturesToKeep = new List<Creature>();
    public List<Creature> allCreatures;
    public List<Creature> actualCreatures;
    public List<GameWorldElement> actualTargets;


    public override string ToString()
    {
        if (selectedCreatures == null)
        {
            return "";
        }
        return selectedCreatures.ToJoinedString("", "", ", ");
    }

    public void PlaySFX(AudioClipContainer sfx, bool loopUntilEnd = false)
    {
        if (sfx == null || sfx.clip == null)
        {
            return;
        }
        // Zero is treated as unset and overwritten on the container itself, so the 0.1 default
        // persists for later plays.
        if (sfx.pitchVariance == 0)
        {
            sfx.pitchVariance = 0.1f;
        }
        // Clips meant to last until the end go to the revert list; all others go to the ordinary
        // stop list.
        if (loopUntilEnd)
        {
            playedSFXToStopAtRevert.Add(sfx.clip);
        }
        else
        {
            playedSFXToStop.Add(sfx.clip);
        }
        Game.I.audioController.Play(sfx.clip, sfx.pitchOffset, sfx.pitchVariance, sfx.fade, sfx.loop, 1f, SfxType.UI);
    }
}
