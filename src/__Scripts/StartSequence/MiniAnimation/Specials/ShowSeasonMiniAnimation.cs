/*
 * Either restores the current season or forces the configured season's graphics. It then sets the
 * burning-forest flag, passing resetToCurrentSeason as the second argument.
 */
using System.Collections;
using Cat;

using UnityEngine;

public class ShowSeasonMiniAnimation : AbstractMiniAnimation
{
    public Season season;
    public bool resetToCurrentSeason;
    public bool burningForest;
    protected override IEnumerator AnimateAllCO(System.Collections.Generic.List<Creature> creatures, System.Collections.Generic.List<GameWorldElement> targets, SSGAData data)
    {
        if (resetToCurrentSeason)
        {
            Game.I.yearController.ForceCurrentSeason(false, false);
        }
        else
        {

            Game.I.yearController.ForceSeasonGraphics(season, true);
        }
        Game.I.yearController.SetBurningForest(burningForest, resetToCurrentSeason);
        yield break;
    }
}
