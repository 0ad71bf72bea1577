/*
 * Poses a localized give-up question and calls GratitiousEndGame if it is accepted.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Game;
using Cat.Localization;


public class GiveUpMenuButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        I.confirmationMessage.PoseQuestion(
            LocalizationEngine.GetText("question_giveup"), I.GratitiousEndGame, null, false, "", false, 0, false, "", "");
    }
}
