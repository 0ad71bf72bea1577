using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     Sets the side mists sprites and color and moves them to a position.
/// </summary>
public class SideMistsMiniAnimation : AbstractMiniAnimation
{
    /// <summary>
    ///     Color.
    /// </summary>
    public Color color = Color.white;

    /// <summary>
    ///     Data for custom mists not already managed by
    ///     a SideMistsType.
    /// </summary>
    public SideMistsController.SideMistsData customSideMistsData;

    /// <summary>
    ///     If not reverted, will be kept forever.
    /// </summary>
    public bool keepForever;

    /// <summary>
    ///     Whether the mists are kept until the mini animation
    ///     is reverted.
    /// </summary>
    public bool keepUntilRevert = true;

    /// <summary>
    ///     Which mists to show.
    /// </summary>
    public SideMistsController.SideMistsType sideMistsType;

    /// <summary>
    ///     Position to transition into.
    /// </summary>
    public SideMistsPosition toPosition;

    //----------------------------------------------------

    public override bool NeedsLoad => keepUntilRevert || keepForever;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        var smc = Game.I.SideMistsController;

        if (sideMistsType == SideMistsController.SideMistsType.Custom)
            smc.SetSprites(customSideMistsData);
        else
            smc.SetSprites(sideMistsType);

        smc.SetSpriteColors(color);

        switch (toPosition)
        {
            case SideMistsPosition.Back:
                smc.MoveBack();
                break;
            case SideMistsPosition.Forward:
                smc.MoveForward();
                break;
            case SideMistsPosition.Hidden:
                smc.MoveHidden();
                break;
        }

        yield return null;
    }
}
