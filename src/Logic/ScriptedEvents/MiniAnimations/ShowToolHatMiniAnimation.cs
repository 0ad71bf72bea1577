using System.Collections;
using System.Collections.Generic;

/// <summary>
///     Hide or show hat and/or tool on pip.
/// </summary>
public class ShowToolHatMiniAnimation : AbstractMiniAnimation
{
    /// <summary>
    ///     Whether or not the hat should be affected.
    /// </summary>
    public bool affectHat;

    /// <summary>
    ///     Whether or not the tool should be affected.
    /// </summary>
    public bool affectTool;

    /// <summary>
    ///     Whether to hide or show.
    /// </summary>
    public bool hideThem;

    //---------------------------------------------------------------------

    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        foreach (var creature in creatures)
        {
            if (!(creature is Pipo)) continue;
            if (hideThem)
            {
                if (affectTool) (creature as Pipo).HideTool();
                if (affectHat) (creature as Pipo).HideHat();
            }
            else
            {
                if (affectTool) (creature as Pipo).ShowTool();
                if (affectHat) (creature as Pipo).ShowHat();
            }
        }

        yield return null;
    }
}
