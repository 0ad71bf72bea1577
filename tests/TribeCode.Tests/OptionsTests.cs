/*
 * Drives the game through a session whose saved files go to a temporary folder: options are
 * changed by clicks and keys, and the screen dumps are searched for the new texts. A second
 * session on the same folder then checks that the choices came back. The using block closes the
 * first session before the second one opens.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The options from the title: the language, a game setting, a key binding and the music's level changed, applied and
// confirmed, are in force at once and again after the program restarts (the title's and the options' texts, the
// setting, the level, the window's size, the pause menu on its new key and not on the old).
public class OptionsTests
{
    [Fact]
    public void ALanguageAKeyAndALevelChosenInTheOptions_TakeEffect_AndAreBackAfterARestart()
    {
        // The random name under the temp folder is shared by both sessions, so the restarted one
        // reads what the first one saved.
        string savedFiles = Path.Combine(Path.GetTempPath(), "tribecode-options-" + Path.GetRandomFileName());
        const string options = "Game/guiMain/optionsMessage/";
        using (var session = new ContinueTests.Session(savedFiles))
        {
            session.Send(BackToTitleTests.ToTheTitle);
            // Clicking the language option once moves it to the next language, Italian ("Gioca").
            // The slider click and one RightArrow press raise the music level to 6.
            string chosen = session.Send("click TitleMessagePanel/TitleScreenButtonsHandler/optionsButton", "wait 2",
                "click " + options + "newPivot_UI/Option_language", "click " + options + "newPivot_Game/Option_fastpassturn_on",
                "click " + options + "newPivot_Video/Option_resolution",
                "click " + options + "controlsPivotsKeyboard0/Option_bind_pause", "wait 0.2", "key M", "wait 0.5",
                "click " + options + "newPivot_Audio/Option_music_level/slider", "key RightArrow", "wait 0.5",
                "click " + options + "ApplyButton", "wait 1", "click ConfirmationMessage/yesButton", "wait 1", "screen");
            Assert.Contains("TitleScreenButtonsHandler/playButton/textUINew: Gioca", chosen);
            Assert.Contains("controlsPivotsKeyboard0/Option_bind_pause/keyText: M", chosen);
            Assert.Contains("newPivot_UI/Option_language/label: Lingua", chosen);
            Assert.Contains("Option_music_level/valueText: 6", chosen);
            // Any log line that begins with an exception's type name fails the test.
            Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
        }

        using var restarted = new ContinueTests.Session(savedFiles);
        // ToTheTitle is an array, so "screen" is appended and the result is turned back into an
        // array for Send.
        Assert.Contains("TitleScreenButtonsHandler/playButton/textUINew: Gioca", restarted.Send(BackToTitleTests.ToTheTitle.Append("screen").ToArray()));
        // After Back, the screen width is read from the running game, so the resolution's effect
        // on the window is checked and not only the label.
        string reopened = restarted.Send("click TitleMessagePanel/TitleScreenButtonsHandler/optionsButton", "wait 2", "screen",
            "click " + options + "BackButton", "wait 1", "call Screen.get_width");
        Assert.Contains("Option_music_level/valueText: 6", reopened);
        Assert.Contains("Option_fastpassturn_on/toggle: on", reopened);
        Assert.Contains("Option_resolution/valueText: 1280x720 60Hz", reopened);
        Assert.Contains("> call Screen.get_width\n1280", reopened);
        // the next language offered, French, has its texts too
        string french = restarted.Send("click TitleMessagePanel/TitleScreenButtonsHandler/optionsButton", "wait 2",
            "click " + options + "newPivot_UI/Option_language", "click " + options + "ApplyButton", "wait 1",
            "click ConfirmationMessage/yesButton", "wait 1", "screen", "click " + options + "BackButton", "wait 1");
        Assert.Contains("TitleScreenButtonsHandler/playButton/textUINew: Jouer", french);
        Assert.Contains("newPivot_UI/Option_language/valueText: Français", french);
        // The session is already at the title, so the title's steps are skipped from the route to
        // the village.
        restarted.Send(BackToTitleTests.ToTheVillage().Skip(BackToTitleTests.ToTheTitle.Length).ToArray());
        // Escape was the pause key before the rebinding, so it must no longer open the pause menu.
        Assert.DoesNotContain("pauseMenu/difficultyUI", restarted.Send("key Escape", "wait 2", "screen"));
        Assert.Contains("pauseMenu/difficultyUI", restarted.Send("key M", "wait 2", "screen"));
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), restarted.Log());
    }
}
