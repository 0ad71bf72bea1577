/*
 * Destroys the creatures the shared data marked for deletion, ignoring the filtered lists, then
 * empties that list so they are not destroyed twice.
 */
using System.Collections;
using System.Collections.Generic;

public class DeleteCreaturesMiniAnimation : AbstractMiniAnimation
{
    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        foreach (var creature in data.spawnedCreaturesToDeleteAtEnd)
        {
            creature.FinalDestroy();
        }
        data.spawnedCreaturesToDeleteAtEnd.Clear();
        yield return null;
    }
}
