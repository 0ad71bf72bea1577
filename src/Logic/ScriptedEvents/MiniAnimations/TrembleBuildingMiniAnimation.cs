using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Makes the target building tremble during an eartquake event.
/// </summary>
public class TrembleBuildingMiniAnimation : AbstractMiniAnimation
{
    /// <summary>
    /// Maximum amplitude in degrees.
    /// </summary>
    public float range = 30f;

    /// <summary>
    /// Maximum duration of the tremble effect.
    /// </summary>
    public float duration = 1f;

    public bool waitForEnd = true;

    //------------------------------------------------------------------

    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        foreach (var gm in targets)
        {
            var poly = gm.GetComponent<PixelTransform>();
            if (poly == null) poly = gm.GetComponentInChildren<PixelTransform>();

            if (poly == null)
            {
                Cat.Debug.LogError("Could not find any pixel transform for trembling!");
                continue;
            }

            StaticInput.TriggerVibrationExtended(5, 5, 5, 5);

            yield return StartCoroutineYield(gm.TrembleCO(gm.GetComponentInChildren<PixelTransform>(),
                duration, range, 30f, 30f), waitForEnd);
        }
    }
}
