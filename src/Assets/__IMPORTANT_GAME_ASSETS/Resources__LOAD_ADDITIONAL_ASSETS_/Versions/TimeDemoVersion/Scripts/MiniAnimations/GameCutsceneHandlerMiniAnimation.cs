/*
 * Waits while the game's cutscene handler plays its first doom event cutscene. In the editor, an
 * object placed under a StartSequenceGeneralAnimation is renamed to Cutscene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameCutsceneHandlerMiniAnimation : AbstractMiniAnimation
{
    private void OnValidate()
    {
        if (!gameObject.scene.IsValid())
        {
            return;
        }

        if (GetComponentInParent<StartSequenceGeneralAnimation>() != null)
        {
            this.name = "Cutscene";
        }
    }

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        yield return Game.I.GameCutscenesHandler.CutsceneFirstDoomEventCO();
    }

}
