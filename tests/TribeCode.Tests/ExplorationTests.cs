using System.Text.RegularExpressions;
using Xunit;

// An exploration as a user sends it: the explorers' camp (a lucky Nature event, shipped locked, brought by the
// designers' test command) stands beside the village's camp; after the turn the exploration bar's button opens the
// panel, where the forest's pack (a pip, five wood, two days) is chosen and started, asked first; the pip leaves, and
// two turns later comes back with what it found (ten berries), which the result panel shows; the one wood left then
// can't send another.
public class ExplorationTests
{
    [Fact]
    public void AForestExplorationFromTheExpeditionCamp_TakesAPipAndFiveWood_AndAfterTwoTurnsBringsItsBerries_AnotherIsRefusedWithoutTheWood()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        Assert.Contains("textUI: Expedition Camp is built", BuildingActionTests.TestEvent(session, "TestEventExecutionWithAnimCO", "Nature_ExpeditionCamp"));
        ContinueTests.PassTurn(session);
        string Count(string shown, string ui) => Regex.Match(shown, ui + "/textUI: (\\d+)").Groups[1].Value;
        string before = session.Send("screen");
        const string pack = "Game/guiMain/ExplorationPanelUI/packUisPivot/packUIprefab(Clone)", start = "Game/guiMain/ExplorationPanelUI/startExplorationButton";
        string started = session.Send("click ExplorationBarUI/openPanelButton", "wait 2", "click " + pack, "wait 1", "click " + start, "wait 2",
            "click ConfirmationMessage/yesButton", "wait 20", "screen");
        Assert.Contains("ExplorationBarUI/daysUI/totalDaysUI: 2", started);
        string away = ContinueTests.PassTurn(session);
        Assert.Equal(int.Parse(Count(before, "PoolResource_Wood")) - 5, int.Parse(Count(away, "PoolResource_Wood")));
        Assert.Equal(int.Parse(Count(before, "totalPipsUI")) - 1, int.Parse(Count(away, "totalPipsUI")));
        ContinueTests.PassTurn(session);
        // the one wood left can't pay for another: the pack is not sent, nor asked about
        string refused = session.Send("click ExplorationBarUI/openPanelButton", "wait 2", "click " + pack, "wait 1", "click " + start, "wait 2", "screen");
        Assert.True(int.Parse(Count(refused, "PoolResource_Wood")) < 5);
        Assert.DoesNotContain("ConfirmationMessage/questionTextUI", refused);
        string log = session.Log();
        Assert.Contains("Result: ResourceAdd Berries 10", log);
        Assert.Contains("Finish exploration anim: Success? True with pips: 1", log);
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), log);
    }
}
