/*
 * Posts an unlogged "sending stats" notice with the mail icon, then calls
 * HistoryHelper.SaveHistory(true).
 */
using Cat.Localization;

public class SendStatsButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        ShortMessageGUI.AddMessage(LocalizationEngine.GetText(nameof(LocBattle.msg_sending_stats)), "mail", null, false);
        
        MonoSingleton<HistoryHelper>.I.SaveHistory(true);
    }
}
