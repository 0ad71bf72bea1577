using System.Text.RegularExpressions;
using Xunit;

// A village that gathers nothing: its berries run out, its pips go hungry and starve, and the game is lost: the
// elder's last words, the score, the highscores, then the game slot. A village left for a new land from the pause menu
// starts again: new pips, no building, the first day's turn.
public class EndOfGameTests
{
    [Fact]
    public void TheNewLandInThePauseMenu_StartsANewVillage()
    {
        using var session = new ContinueTests.Session();
        string left = ContinueTests.FirstTurn(session);
        string shown = session.Send("key Escape", "wait 2", "click Game/guiMain/pauseMenu/RrerollButton", "wait 2", "screen");
        Assert.Contains("ConfirmationMessage/questionTextUI: Leave this village", shown);
        session.Send("click ConfirmationMessage/yesButton", "wait 3");
        for (int i = 0; i < 20 && !shown.Contains("A new land"); i++)
        {
            shown = session.Send("wait 4", "screen");
            ContinueTests.ClosePopup(session, shown);
        }
        string village = session.Send("wait 10", "screen", "objects Creature", "objects Building");
        Assert.Contains("TurnUI/text1UI: 06", village);
        Assert.Contains("C_Elder", village);
        Assert.NotEqual(ContinueTests.Creatures(left), ContinueTests.Creatures(village));
        Assert.DoesNotContain("B_Bivacco", village);
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }

    [Fact]
    public void WhenTheBerriesRunOut_ThePipsStarve_AndTheLostGameShowsItsScoreAndTheHighscores()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        // at HARD (set as the designers' debug key sets it), the score's difficulty row is worth a quarter more
        session.Send("call DifficultyHandler.SetDifficultyChoice HARD");
        string shown = "";
        for (int i = 0; i < 150 && !shown.Contains("endGameUnlockMenu/namesTr"); i++)
        {
            string now = session.Send("wait 3", "screen");
            shown += now;
            if (!ContinueTests.ClosePopup(session, now) && !now.Contains("The village is lost")) session.Send("key Space", "wait 2", "key Space", "wait 60");
        }
        shown += session.Send("wait 10", "screen"); // the score's rows rise to their points
        Assert.Matches(@"gameLogGUI/instancePrefab\(Clone\)/textUI: \w+ died: Hungry", shown);
        Assert.Contains("textUI: The village is lost", shown);
        Assert.Contains("tutorialMessage/textUI: No one is left", shown);
        Assert.Contains("endGameUnlockMenu/namesTr/row10/textUI: Difficulty", shown);
        Assert.Contains("endGameUnlockMenu/multTr/row10/textUI: x1.25", shown);
        Assert.Matches(@"endGameUnlockMenu/scoreTr/row10/textUI: [1-9]", shown);
        Assert.Contains("endGameUnlockMenu/namesTr/row1/textUI: Turns", shown);
        Assert.DoesNotContain("textUI: Doomsday called", shown); // its row waits for the tower, which a won game unlocks
        string scores = session.Send("click Game/guiMain/endGameUnlockMenu/SelectableFocusGroup/CloseButton", "wait 10", "screen");
        Assert.Contains("highScoreHandler/screen/dropdownElder", scores);
        Assert.Contains("highScoreHandler/screen/dropdownDifficulty/valueText: Hard", scores); // the board listed: the game's
        string slot = session.Send("click Game/highScoreHandler/screen/SelectableFocusGroup/CloseButton", "wait 5", "screen");
        Assert.Contains("phase: CurrentGameSlot", slot);
        Assert.DoesNotContain("highScoreHandler/screen/dropdown", slot);
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }
}
