using System.Collections;
using System.Collections.Generic;

/// <summary>
///     Makes the target creature tremble during an eartquake event.
/// </summary>
public class TrembleCreatureMiniAnimation : AbstractMiniAnimation
{
    /// <summary>
    ///     Maximum duration of the tremble effect.
    /// </summary>
    public float duration = 1f;

    /// <summary>
    ///     Maximum amplitude in degrees.
    /// </summary>
    public float range = 30f;

    public bool waitForEnd = true;

    //------------------------------------------------------------------

    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        foreach (var creature in creatures)
        {
            StaticInput.TriggerVibrationExtended(5, 5, 5, 5);

            yield return
                StartCoroutineYield(
                    creature.TrembleCO(creature.creatureSpriteRenderer.GetOrAddComponent<PixelTransform>(),
                        duration, range, 30f, 30f), waitForEnd);
        }
    }
}
