using System.Linq;
using Xunit;

// The title's tutorial question answered yes: the elder's steps in the village, each going on when it is done as it asks,
// the hints, the skip button that ends the tutorial, and the pause menu's short hints.
public class TutorialTests
{
    [Fact]
    public void TheTutorialsStepsGoOnAsTheyAreDone_ItsHintsShowOneByOne_AndItsSkipButtonEndsIt_ThePlayGoingOn()
    {
        using var session = new ContinueTests.Session();
        session.Send(BackToTitleTests.ToTheTitle.Concat(new[] {
            "click TitleMessagePanel/TitleScreenButtonsHandler/newGameButton", "wait 3", "click ConfirmationMessage/yesButton", "wait 20" }).ToArray());
        string shown = "";
        for (int i = 0; i < 80 && !shown.Contains("textUI: Welcome, my people"); i++)
            shown = session.Send("click Game/guiMain/tutorialMessage/advanceButton", "wait 2", "screen");
        Assert.Contains("textUI: Welcome, my people", shown);
        // the next step asks for the camp: its words stay until the camp is placed
        string asked = session.Send("click Game/guiMain/tutorialMessage/advanceButton", "wait 2", "click Game/guiMain/tutorialMessage/advanceButton", "wait 2", "screen");
        Assert.Contains("textUI: First, our camp", asked);
        ContinueTests.PlaceTheCamp(session);
        // then the hints unlocked so far show in the hints' frame, one by one, its next button going on (the last closes it)
        string hints = "";
        const string frame = "tutorialFramePanel/tutorialTitleTextUI", next = "click InstructionsHandler/tutorialFramePanel/NextButton";
        for (int i = 0; i < 10 && !hints.Contains(frame); i++) hints = session.Send("wait 2", "screen");
        Assert.DoesNotContain("First, our camp", hints);
        Assert.Contains("tutorialNumberTextUI: 1/", hints);
        Assert.Contains("tutorialTitleTextUI: Homeless pips", hints);
        Assert.Contains("4-HomelessPips/textUI: A pip without a home", hints);
        Assert.Contains("tutorialNumberTextUI: 2/", hints = session.Send(next, "wait 1", "screen"));
        for (int i = 0; i < 15 && hints.Contains(frame); i++) hints = session.Send(next, "wait 1", "screen");
        Assert.DoesNotContain(frame, hints);

        // the first turn's steps: the elder's memories (closed), then how to build, which the skip button ends
        shown = session.Send("click Game/guiMain/tutorialMessage/advanceButton", "wait 2", "click Game/guiMain/tutorialMessage/advanceButton", "wait 2",
            "key Space", "wait 2", "key Space", "wait 70", "screen");
        string seen = shown;
        for (int i = 0; i < 30 && !shown.Contains("textUI: Now we can build"); i++)
        {
            ContinueTests.ClosePopup(session, shown);
            seen += shown = session.Send("wait 3", "screen");
            // the hints' frame opened again shows its one hint, not those of the first opening with it
            Assert.True(System.Text.RegularExpressions.Regex.Matches(shown, "InstructionsPivot/").Count <= 1, shown);
        }
        Assert.Contains("textUI: I remember things", seen);
        Assert.Contains("tutorialTitleTextUI: Memories", seen);
        Assert.Contains("Skip the whole tutorial?", session.Send("click Game/guiMain/tutorialSkipButton", "wait 2", "screen"));
        string after = session.Send("click ConfirmationMessage/yesButton", "wait 3", "screen");
        Assert.DoesNotContain("Now we can build", after);
        Assert.Contains("TurnUI/text1UI: 08", ContinueTests.PassTurn(session));
        // the pause menu's short hints: a click on the hint shows the next one
        Assert.Contains("pauseMenu/ShortHintUI: A building works only with a pip", session.Send("key Escape", "wait 2", "screen"));
        Assert.Contains("ShortHintUI: Wood builds", session.Send("click Game/guiMain/pauseMenu/ShortHintButton", "wait 1", "screen"));
    }
}
