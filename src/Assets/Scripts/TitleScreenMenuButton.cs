/*
 * Returns to the title screen at once in the end phase, and otherwise after a localized
 * confirmation.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Game;
using Cat.Localization;

public class TitleScreenMenuButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        if (I.IsPhase(GamePhase.END)) I.ReturnToMain(false);
        else I.confirmationMessage.PoseQuestion(LocalizationEngine.GetText("question_totitle_ingame"), ReturnToMain, null, false, "", false, 0, false, "", "");
    }
    
    /// <summary>
    /// A parameterless wrapper, so the return can serve as the confirmation callback.
    /// </summary>
    private void ReturnToMain()
    {
        I.ReturnToMain();
    }
}
