/*
 * Shows a narration message through the cutscene handler for a cut target and key, with an
 * optional phrase index and talking animation. Nothing happens when narrations are disabled in
 * GConfig.
 */
using Cat;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CutsceneMiniAnimation : AbstractMiniAnimation
{
    public GameCutscenesHandler.CutTarget cutTarget;
    public string tutorialKey;
    public int phraseIndex = -1;
    public AnimChoice talkingAnim;
    public int talkingSeq = 0;

    /// <summary>
    /// Renames the object to Cutscene only inside a valid scene and under a
    /// StartSequenceGeneralAnimation.
    /// </summary>
    private void OnValidate()
    {
        if (!gameObject.scene.IsValid())
        {
            return;
        }

        if (GetComponentInParent<StartSequenceGeneralAnimation>() != null)
        {
            name = "Cutscene";
        }
    }

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        if (!GConfig.I.enableNarrations)
        {
            yield break;
        }

        // An empty key falls back to the event definition name of the EventLogic on the owner. It
        // is stored in the field, so later triggers reuse it.
        if (tutorialKey.IsNullOrEmpty())
        {
            tutorialKey = ssga.GetComponent<EventLogic>().eventDefinition.name;
        }

        yield return Game.I.GameCutscenesHandler.ShowCutMessage(cutTarget, tutorialKey,
                        false, phraseIndex, talkingAnim, talkingSeq);
    }
}
