/*
 * Spawns one new pip per selected creature, clears its special states, morphs it with morphDef and
 * places it 0.3 units left of that creature. Each pip is registered for deletion at the end. Flags
 * control whether it is hidden, becomes the shared target, or is appended to the selected
 * creatures.
 */
using System.Collections;
using Cat;

using UnityEngine;

public class ShowCreatureMiniAnimation : AbstractMiniAnimation
{

    public CreatureDefinition creatureDefinition;
    public MorphDefinition morphDef;
    public bool setAsSharedTarget;
    public bool spawnHidden;
    public bool addToCreatures;


    protected override IEnumerator AnimateAllCO(System.Collections.Generic.List<Creature> creatures, System.Collections.Generic.List<GameWorldElement> targets, SSGAData data)
    {
        var toAdd = new System.Collections.Generic.List<Creature>();
        foreach (var c in creatures)
        {
            var newPip = Game.I.pipsHandler.SpawnNewPip(false);
            newPip.ClearSpecialStates(false, Alignment.NONE);
            newPip.SetMorphed(morphDef, 0);
            var pos = c.transform.position + Vector3.left * 0.3f;
            newPip.SetPos(pos, false);
            toAdd.Add(newPip);
            if (setAsSharedTarget)
            {
                // With several creatures, the last spawned pip is the one left as the shared
                // target.
                data.sharedTargetGO = newPip.gameObject;
            }

            data.spawnedCreaturesToDeleteAtEnd.Add(newPip);


            if (spawnHidden)
            {
                newPip.Hide();
            }
        }

        if (addToCreatures)
        {
            data.selectedCreatures.AddRange(toAdd);
        }

        yield break;
    }
}
