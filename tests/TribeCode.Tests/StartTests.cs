using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// The start as a user runs it: the player (player/) as its own program, with the shipped Data, commands on its input.
public class StartTests
{
    /// <summary>Starts the player with its input and outputs redirected and a saved-files folder of its own.</summary>
    internal static Process StartPlayer()
    {
        string dll = Path.Combine(AppContext.BaseDirectory, "Player.dll");
        var start = new ProcessStartInfo("dotnet", "\"" + dll + "\"")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            WorkingDirectory = AppContext.BaseDirectory,
        };
        start.Environment["TRIBECODE_PERSISTENT_DATA"] = Path.Combine(Path.GetTempPath(), "tribecode-start-" + Path.GetRandomFileName());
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
