using System.Collections;
using System.Collections.Generic;

/// <summary>
///     Changes the wind force.
/// </summary>
public class WindMiniAnimation : AbstractMiniAnimation
{
    /// <summary>
    ///     The wind force value.
    /// </summary>
    public float force = 1f;

    public override bool NeedsLoad => true;

    private void OnValidate()
    {
        if (!gameObject.scene.IsValid()) return;

        name = $"Wind_{force}";
    }

    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        Game.I.WindHandler.SetWindForce(force);
        yield break;
    }
}
