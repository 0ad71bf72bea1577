using System.Text.RegularExpressions;
using Xunit;

// The scales over the turns: the autumn's vision shows the winter coming on the Cold scale, whose threat is low, and the
// winter's arrival raises it (the season's temporary rise), told in the game log.
public class ScalesTests
{
    [Fact]
    public void TheWintersArrival_RaisesTheColdScalesThreat()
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
        Assert.Contains("Game/toolTipPopUp/textUI: Threat: moderate", session.Send("mouse UIScaleBalance_Cold", "wait 2", "screen"));
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }
}
