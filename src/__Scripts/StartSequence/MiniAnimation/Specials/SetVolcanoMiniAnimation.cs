/*
 * Sets the volcano on the shared out structure to the configured state and optionally shakes it.
 * It reads ssga.sharedOutStructure, which an earlier step must have set to an object with a
 * VolcanoController.
 */
using System.Collections;
using Cat;
using UnityEngine;

public class SetVolcanoMiniAnimation : AbstractMiniAnimation
{
    public VolcanoController.State state;
    public bool shakeIt;

    protected override IEnumerator AnimateAllCO(System.Collections.Generic.List<Creature> creatures, System.Collections.Generic.List<GameWorldElement> targets, SSGAData data)
    {
        var volcano = ssga.sharedOutStructure.GetComponent<VolcanoController>();
        volcano.SetState(state);
        if (shakeIt)
        {
            volcano.Shake();
        }

        yield return null;
    }
}
