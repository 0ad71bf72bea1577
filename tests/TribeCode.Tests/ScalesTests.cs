using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The scales over the turns: a scale's event comes when its threat is within the event's condition (the crows for
// Serenity, the fever, the sickness or the healing herbs, a choice, for Health), a risk's roll deciding whether the
// village's defence prevents it; the autumn's vision shows the winter
// coming on the Cold scale, whose threat is low, and the winter's arrival raises it (the season's rise), told in the game
// log; the raised threat is back after the village is left and played again. The prophecy's tree shows the crows' details.
public class ScalesTests
{
    [Fact]
    public void TheScalesEventComes_AndTheWintersArrivalRaisesTheColdScalesThreat_KeptThroughALoad()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        // two berry bushes, whose workers keep the four pips fed up to the winter
        var bushes = ContinueTests.BerryBushes(session);
        ContinueTests.PassTurn(session);
        foreach (string bush in bushes) ContinueTests.Click(session, bush);

        string shown = "", coming = "";
        for (int i = 0; i < 30 && !shown.Contains("TurnUI/text2UI: Winter"); i++)
        {
            shown = ContinueTests.PassTurn(session);
            if (coming == "" && session.Send("objects UIScaleBalance").Contains("UIScaleBalance_Cold"))
                coming = session.Send("mouse UIScaleBalance_Cold", "wait 2", "screen", "mouse 99 99", "wait 1");
        }
        Assert.Contains("UIScaleBalance_Cold/predictionsPivot/UIPrediction_Season_Winter", coming);
        Assert.Contains("Game/toolTipPopUp/textUI: Threat: low", coming);
        Assert.Contains("Game/gameLogGUI/instancePrefab(Clone)/textUI: Cold rises", shown);
        string log = ContinueTests.GameLog(session);
        Assert.Contains("textUI: The Crows has come", log);
        // the day before, Health's first risk: the fever or the sickness, or, prevented by the village's defence, a lucky
        // event, the herbs or the herbalist
        Assert.Matches("textUI: The (Fever|Sickness|Healing Herbs|Herbalist) has come", log);
        // the herbs' choice: its first path (ClosePopup's click), a remedy, lowers Health's threat
        if (log.Contains("The Healing Herbs has come")) Assert.Contains("textUI: Sickness falls", log);
        // the prophecy's button opens the tree, where the crows, come, show their details under the pointer
        string details = session.Send("click Game/commonButtonsMenu/prophecyButton", "wait 3",
            "mouse Game/EventsTreeMenu/EventTreeInstanceUI_Scale_Fear_CrowAppear", "wait 1", "screen", "mouse 99 99", "click Game/EventsTreeMenu/closeButton", "wait 2");
        Assert.Contains("UIEventDetails/nameText: The Crows", details);
        Assert.Contains("Game/toolTipPopUp/textUI: Threat: moderate", session.Send("mouse UIScaleBalance_Cold", "wait 2", "screen"));

        // the first Play after an event was predicted asks whether to send the statistics
        session.Send("mouse 99 99");
        session.Send(BackToTitleTests.LeaveTheVillage.Concat(new[] { "click TitleMessagePanel/TitleScreenButtonsHandler/playButton", "wait 5" }).ToArray());
        Assert.Contains("ConfirmationMessage/titleTextUI: Statistics", session.Send("screen"));
        session.Send("click ConfirmationMessage/noButton", "wait 3");
        Assert.Contains("TurnUI/text2UI: Winter", ContinueTests.FromTheSlot(session));
        Assert.Contains("Game/toolTipPopUp/textUI: Threat: moderate", session.Send("mouse UIScaleBalance_Cold", "wait 2", "screen"));
        string gameLog = session.Log();
        // a risk's battle waited for its roll (ClosePopup's click on the scale's roll button), which decided it
        Assert.Matches(@"Rolled: [\d.]+\s+(Warning: )?Attack threshold", gameLog);
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), gameLog);
    }
}
