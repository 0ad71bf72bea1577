using System.Collections;
using System.Collections.Generic;

/// <summary>
///     A mini-animation that will stops any speaking and will
///     put the selected creatures in "Idle" animation.
/// </summary>
public class StopAnimsSpeakMiniAnimation : AbstractMiniAnimation
{
    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        foreach (Creature creature in creatures)
        {
            creature.SetAnimation(AnimChoice.Idle);
            creature.StopSpeaking();
        }

        yield return null;
    }
}
