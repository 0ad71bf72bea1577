using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     Switches the season graphics to the event's season
///     behind a fast fade.
/// </summary>
public class SwitchSeasonMiniAnimation : AbstractMiniAnimation
{
    /// <summary>
    ///     The sfx to launch.
    /// </summary>
    public AudioClip sfxEffect;
    
    private const float seasonSwitchTime = 0.5f;
    
    protected override IEnumerator AnimateAllCO(List<Creature> creatures,
        List<GameWorldElement> targets, SSGAData data)
    {
        yield return Game.I.screenFlashGui.FadeOutGameFastCO();

        EventLogic diseaseEventLogic = GetComponentInParent<EventLogic>();

        Game.I.yearController.ForceSeasonGraphics(diseaseEventLogic.eventDefinition.season);

        Game.I.audioController.Play(sfxEffect);

        Game.I.yearController.TriggerSeasonalEffects();

        yield return new WaitForSeconds(seasonSwitchTime);

        yield return Game.I.screenFlashGui.FadeInGameFastCO();
    }
}
