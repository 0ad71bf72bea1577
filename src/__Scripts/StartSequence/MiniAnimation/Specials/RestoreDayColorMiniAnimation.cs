/*
 * Asks the day color handler to restore its default colors, passing false, and finishes at once
 * without touching creatures or targets.
 */
using System.Collections;
using Cat;

using UnityEngine;

public class RestoreDayColorMiniAnimation : AbstractMiniAnimation
{
    protected override IEnumerator AnimateAllCO(System.Collections.Generic.List<Creature> creatures, System.Collections.Generic.List<GameWorldElement> targets, SSGAData data)
    {
        Game.I.dayColorHandler.RestoreDefaultColors(false);
        yield break;
    }
}
