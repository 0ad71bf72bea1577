using System.Text.RegularExpressions;
using Xunit;

// A new game from the title as a user starts it: the tutorial question, the name (empty, then typed), play.
public class NewGameTests
{
    [Fact]
    public void NewGameFromTheTitle_AsksTheTutorialQuestion_TakesTheName_AndLoadsTheVillage()
    {
        string output = StartTests.RunPlayer(out string log,
            "wait 5", "key Space", "wait 6", "key Space", "wait 2",
            "click TitleMessagePanel/TitleScreenButtonsHandler/newGameButton", "wait 3", "screen",
            "click ConfirmationMessage/noButton", "wait 5",
            "click NewGameMenu/enterPlayerNameGui", "key Return", "screen",
            "click NewGameMenu/enterPlayerNameGui", "type Ada", "key Return", "screen",
            "click NewGameMenu/BtnPlay", "wait 20", "screen", "objects Creature", "quit");

        string[] screens = output.Split("> screen");
        Assert.Contains("ConfirmationMessage/questionTextUI: Your first village?", screens[1]);
        Assert.Contains("[button] ConfirmationMessage/noButton/textUINew: Skip the tutorial", screens[1]);
        // an empty name is the elder's default name
        Assert.Contains("phase: NEWGAME", screens[2]);
        Assert.Contains("[button] NewGameMenu/enterPlayerNameGui/textUi: Matus", screens[2]);
        Assert.Contains("[button] NewGameMenu/enterPlayerNameGui/textUi: Ada", screens[3]);
        // the village is made while the narrator speaks: the elder and the starting pips
        Assert.Contains("Game/guiMain/tutorialMessage/textUI: Long ago", screens[4]);
        Assert.Equal(4, Regex.Matches(screens[4], @"WorldReposition/C_Pip_\w+ ").Count);
        Assert.Contains("WorldReposition/C_Elder ", screens[4]);
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), log);
    }
}

// Back to the title from a running village: the pause key, the pause menu's exit, its question answered yes.
public class BackToTitleTests
{
    [Fact]
    public void PauseMenuExit_AsksFirst_ThenClearsTheVillageAndShowsTheTitle()
    {
        var commands = new System.Collections.Generic.List<string> { "wait 5", "key Space", "wait 6", "key Space", "wait 2",
            "click TitleMessagePanel/TitleScreenButtonsHandler/newGameButton", "wait 3", "click ConfirmationMessage/noButton", "wait 5",
            "click NewGameMenu/BtnPlay", "wait 20" };
        // the intro's messages, each a click to finish its text and one to go on
        for (int i = 0; i < 50; i++) commands.AddRange(new[] { "click Game/guiMain/tutorialMessage/advanceButton", "wait 2" });
        commands.AddRange(new[] { "wait 5", "screen", "key Escape", "wait 2", "click Game/guiMain/pauseMenu/titleScreenButton", "wait 2",
            "screen", "click ConfirmationMessage/yesButton", "wait 10", "key Space", "wait 2", "screen", "quit" });
        string output = StartTests.RunPlayer(out string log, commands.ToArray());

        string[] screens = output.Split("> screen");
        // the village: its starting resources (PConfig.StartingResources) in the resources bar
        Assert.Contains("phase: LEVEL", screens[1]);
        Assert.Contains("PoolResource_Berries/textUI: 10", screens[1]);
        Assert.Contains("PoolResource_Wood/textUI: 6", screens[1]);
        Assert.Contains("ConfirmationMessage/questionTextUI: Back to the title?", screens[2]);
        Assert.Contains("[button] ConfirmationMessage/yesButton/textUINew: Yes", screens[2]);
        Assert.Contains("phase: TITLE", screens[3]);
        Assert.Contains("[button] TitleMessagePanel/TitleScreenButtonsHandler/playButton/textUINew: Play", screens[3]);
        Assert.DoesNotContain("PoolResource_Berries", screens[3]);
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), log);
    }
}
