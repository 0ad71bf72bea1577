/*
 * Posts an unlogged "sending logs" notice, then sends a manual error report through the bug report
 * handler.
 */
using Cat.Localization;

public class SendErrorButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        ShortMessageGUI.AddMessage(LocalizationEngine.GetText(nameof(LocBattle.msg_sending_logs)), "mail", null, false);
        Game.I.bugReportHandler.SendErrorReport($"Manual Error Log.", false);
    }
}
