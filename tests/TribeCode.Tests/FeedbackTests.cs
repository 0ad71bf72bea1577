using System.Text.RegularExpressions;
using Xunit;

// The pause menu's bug report (its panel open covers the game's UI, and the game's keys wait until F8 closes it) and feedback, and the statistics
// chosen in its options: each is built as the code builds it and, no server being reachable from here, is not sent; the
// log tells what it held.
public class FeedbackTests
{
    [Fact]
    public void TheBugReportTheFeedbackAndTheStatistics_AreNotSent_AndTheLogShowsWhatTheyHeld()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        const string options = "click Game/guiMain/optionsMessage/";
        // the bug panel covers the game: the pause menu's close button, clicked under it, leaves the menu open
        string covered = session.Send("key Escape", "wait 2", "click Game/guiMain/pauseMenu/SendBugButton", "wait 1",
            "click Game/guiMain/pauseMenu/closeButton", "wait 2", "screen");
        Assert.Contains("Game/guiMain/pauseMenu/ShortHintUI", covered);
        session.Send("key F8", "wait 1", "click Game/guiMain/pauseMenu/SendSTOMTButton", "wait 1",
            "click Game/guiMain/pauseMenu/optionsButton", "wait 2", options + "newPivot_Game/Option_analytics_optin", "wait 1",
            options + "ApplyButton", "wait 1", "click ConfirmationMessage/yesButton", "wait 1", options + "BackButton", "wait 2",
            "click Game/guiMain/pauseMenu/closeButton", "wait 2");
        string turn = ContinueTests.PassTurn(session);
        Assert.True(turn.Contains("TurnUI/text1UI: 08"), turn);
        string log = session.Log();
        Assert.Contains("Bug report panel opened: its Trello board can't be reached", log);
        Assert.Contains("Stomt widget shown (labels: label1, label2; data: CustomKey: Value/Data): the Stomt server can't be reached", log);
        Assert.Matches(@"Analytics event turn_completed \{.*turn: \d+.*\} not sent", log);
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), log);
    }
}
