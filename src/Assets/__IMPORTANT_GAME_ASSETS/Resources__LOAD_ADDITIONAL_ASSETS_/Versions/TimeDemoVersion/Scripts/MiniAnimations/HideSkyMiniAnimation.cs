/*
 * Starts the camera move to the level, gives it 1.5 seconds, and then hides everything on the sky
 * screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HideSkyMiniAnimation : AbstractMiniAnimation
{
    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        Game.I.cameraIntroController.MoveToLevel(false);

        yield return new WaitForSeconds(1.5f);

        Game.I.skyScreen.HideAll();
    }
}
