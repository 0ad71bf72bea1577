/*
 * Applies worldColorData as the day color through the day color handler.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChangeDayColorMiniAnimation : AbstractMiniAnimation
{
    public bool keepUntilRevert = true;
    public bool forever;

    public WorldColorData worldColorData;


    /// <summary>
    /// Reports NeedsLoad when the color is meant to persist, through either keepUntilRevert or
    /// forever.
    /// </summary>
    public override bool NeedsLoad => keepUntilRevert || forever;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        Game.I.dayColorHandler.SetDayWorldColorData(worldColorData);
        yield break;
    }
}
