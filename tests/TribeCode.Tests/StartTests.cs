using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The start as a user runs it: the player (player/) as its own program, with the shipped Data, commands on its input.
public class StartTests
{
    /// <summary>Starts the player with its input and outputs redirected and a saved-files folder of its own (or the
    /// one given, as a restart finds its files again).</summary>
    internal static Process StartPlayer(string savedFiles = null)
    {
        string dll = Path.Combine(AppContext.BaseDirectory, "Player.dll");
        var start = new ProcessStartInfo("dotnet", "\"" + dll + "\"")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            WorkingDirectory = AppContext.BaseDirectory,
        };
        start.Environment["TRIBECODE_PERSISTENT_DATA"] = savedFiles ?? Path.Combine(Path.GetTempPath(), "tribecode-start-" + Path.GetRandomFileName());
        return Process.Start(start);
    }

    /// <summary>Runs the player with these commands; returns what it printed, and its log (standard error) in errorLog.</summary>
    internal static string RunPlayer(out string errorLog, params string[] commands)
    {
        using (var player = StartPlayer())
        {
            var errors = player.StandardError.ReadToEndAsync();
            player.StandardInput.Write(string.Join("\n", commands) + "\n");
            player.StandardInput.Close();
            string output = player.StandardOutput.ReadToEnd();
            Assert.True(player.WaitForExit(240000), "the player did not end");
            errorLog = errors.Result;
            Assert.True(player.ExitCode == 0, "exit code " + player.ExitCode + "\n" + output);
            return output;
        }
    }

    [Fact]
    public void TheGameLoads_AndAKeyAtTheLogoShowsTheTitleWithItsButtons()
    {
        string output = RunPlayer(out string log, "wait 5", "screen", "key Space", "screen", "quit");

        string[] screens = output.Split("> screen");
        Assert.Contains("ready", screens[0]);
        Assert.Contains("phase: LOGO", screens[1]);
        Assert.Contains("phase: TITLE", screens[2]);
        Assert.Contains("[button] TitleMessagePanel/TitleScreenButtonsHandler/playButton/textUINew: Play", screens[2]);
        Assert.Contains("[button] TitleMessagePanel/TitleScreenButtonsHandler/newGameButton/textUINew: New game", screens[2]);
        // nothing threw on the way (an exception that the engine caught is logged as "SomeException: ...")
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), log);
        Assert.DoesNotContain("can't be read", log);
    }
}

// The title's other buttons: the credits (and back), the changelog, the news, each closed, then quit (asked first), which
// ends the program.
public class TitleMenusTests
{
    [Fact]
    public void CreditsChangelogAndNews_ShowAndClose_AndQuitEndsTheProgram()
    {
        const string buttons = "click TitleMessagePanel/TitleScreenButtonsHandler/";
        string output = StartTests.RunPlayer(out string log, BackToTitleTests.ToTheTitle.Concat(new[] {
            buttons + "creditsButton", "wait 6", "screen", "click CreditsMenu/BtnBack", "wait 6", "key Space", "wait 3", "screen",
            buttons + "changelogButton", "wait 3", "screen", "click ChangelogMessage/SelectableFocusGroup/CloseButton", "wait 3",
            buttons + "newsButton", "wait 3", "screen", "click NewsMessage/SelectableFocusGroup/CloseButton", "wait 3",
            buttons + "quitButton", "wait 2", "screen", "click ConfirmationMessage/yesButton", "wait 2", "screen" }).ToArray());

        string[] screens = output.Split("> screen");
        Assert.Contains("phase: CREDITS", screens[1]);
        Assert.Contains("CreditsMenu/textUI: dotAGE", screens[1]);
        Assert.Contains("phase: TITLE", screens[2]);
        Assert.Contains("TitleScreenButtonsHandler/creditsButton/textUINew: Credits", screens[2]);
        Assert.Contains("ChangelogMessage/textUI: 0.2.3", screens[3]);
        // the news sheet's entries, the newest first
        Assert.Matches("NewsMessage/textUI: Balance update.*The village of dotAGE opens its gates", screens[4]);
        Assert.DoesNotContain("ChangelogMessage/textUI", screens[4]);
        Assert.Contains("ConfirmationMessage/questionTextUI: Quit the game?", screens[5]);
        Assert.Equal(6, screens.Length); // the yes ended the program: the screen after it never ran
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), log);
    }
}
