/*
 * Shows a scale on a floating class UI with an eye animation and an optional cut message, then
 * moves the UI away and hides it. The scale is one of the apocalypse controller's four scales, or
 * the incoming prediction's scale. Checks on the main scale and on dilemma trust can end the step
 * early. The sentientDomains save flag is set before those checks, so it is set even when nothing
 * is shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DomainTalksMiniAnimation : AbstractMiniAnimation
{
    public int Index;
    public string EyeAnim;
    public string MessageKey;
    public bool getFromEvent;

    public bool checkMainScale;
    public bool forMainScale;
    public bool checkTrust;
    public bool trust;
    public bool perScaleText;
    public bool showGodRays;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        Game.I.playerGameDetails.saveData.sentientDomains = true;

        ScaleDefinition chosenScale = null;
        // Index 0 to 3 picks scale1 to scale4; any other value leaves no scale unless getFromEvent
        // finds a prediction.
        switch (Index)
        {
            case 0:
                chosenScale = Game.I.eventController.apocalypseController.scale1;
                break;
            case 1:
                chosenScale = Game.I.eventController.apocalypseController.scale2;
                break;
            case 2:
                chosenScale = Game.I.eventController.apocalypseController.scale3;
                break;
            case 3:
                chosenScale = Game.I.eventController.apocalypseController.scale4;
                break;
        }

        if (getFromEvent)
        {
            var pred = Game.I.eventController.incomingPrediction;
            if (pred != null)
            {
                chosenScale = pred.ScaleDef;
            }
        }

        // This reads as (chosenScale == boss scale) != forMainScale, so the step ends when whether
        // the scale is the main one does not match forMainScale.
        if (checkMainScale && chosenScale == Game.I.scalesHandler.chosenScenario.BossClass.scale != forMainScale)
        {
            yield break;
        }
        if (checkTrust && trust != Game.I.playerGameDetails.saveData.DilemmaTrust)
        {
            yield break;
        }

        var f = Game.I.tutorialController.message.FloatingClassUI1;
        f.classUI.AssignScale(chosenScale);
        f.Show();

        f.classUI.PlayEyeAnimation(EyeAnim);

        f.GoTo(new Vector3(0, 0));

        if (showGodRays)
        {
            Game.I.eventController.apocalypseController.godAnimation.raysGO.SetActive(true);
        }
        if (MessageKey != "")
        {
            string key = MessageKey;
            // Example: MessageKey intro with a scale named Fire gives intro_fire.
            if (perScaleText)
            {
                key = key + "_" +
                    chosenScale.name.ToLower();
            }
            yield return Game.I.GameCutscenesHandler.ShowCutMessage(
                GameCutscenesHandler.CutTarget.Scale, key,
                false, 0, AnimChoice.NONE, 0);
        }
        else
        {
            // Without a message the UI stays up for two seconds.
            yield return new WaitForSeconds(2);
        }

        // The rays are turned off whether or not this step turned them on. The UI then moves to
        // (0, 1000) and is hidden after one second.
        Game.I.eventController.apocalypseController.godAnimation.raysGO.SetActive(false);
        f.GoTo(new Vector3(0, 1000));
        yield return new WaitForSeconds(1);

        f.Hide();
    }
}
