using System.Text.RegularExpressions;
using Xunit;

// A village that gathers nothing: its berries run out, its pips go hungry and starve, and the game is lost: the
// elder's last words, the score, the highscores, then the game slot.
public class EndOfGameTests
{
    [Fact]
    public void WhenTheBerriesRunOut_ThePipsStarve_AndTheLostGameShowsItsScoreAndTheHighscores()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        string shown = "";
        for (int i = 0; i < 150 && !shown.Contains("endGameUnlockMenu/namesTr"); i++)
        {
            string now = session.Send("wait 3", "screen");
            shown += now;
            if (!ContinueTests.ClosePopup(session, now) && !now.Contains("The village is lost")) session.Send("key Space", "wait 2", "key Space", "wait 60");
        }
        Assert.Matches(@"gameLogGUI/instancePrefab\(Clone\)/textUI: \w+ died: Hungry", shown);
        Assert.Contains("textUI: The village is lost", shown);
        Assert.Contains("tutorialMessage/textUI: No one is left", shown);
        Assert.Contains("endGameUnlockMenu/namesTr/row10/textUI: Difficulty", shown);
        Assert.Contains("highScoreHandler/screen/dropdownElder",
            session.Send("click Game/guiMain/endGameUnlockMenu/SelectableFocusGroup/CloseButton", "wait 10", "screen"));
        string slot = session.Send("click Game/highScoreHandler/screen/SelectableFocusGroup/CloseButton", "wait 5", "screen");
        Assert.Contains("phase: CurrentGameSlot", slot);
        Assert.DoesNotContain("highScoreHandler/screen/dropdown", slot);
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }
}
