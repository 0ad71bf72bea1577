using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The media a user keeps: the turn recorded as a GIF into the saved files' media folder and loaded into its preview,
// and the screenshot button's PNG there.
public class MediaTests
{
    [Fact]
    public void ATurnIsSavedAsAGifThatThePreviewShows_AndTheScreenshotButtonWritesAPng()
    {
        string savedFiles = Path.Combine(Path.GetTempPath(), "tribecode-media-" + Path.GetRandomFileName());
        string media = Path.Combine(savedFiles, "media");
        using var session = new ContinueTests.Session(savedFiles);
        Assert.Contains("Game/gameLogGUI/instancePrefab(Clone)/textUI: GIF saved", ContinueTests.FirstTurn(session));
        string gif = Directory.GetFiles(media, "*.gif").Single();
        Assert.Equal("GIF89a", new string(File.ReadAllBytes(gif).Take(6).Select(b => (char)b).ToArray()));

        Assert.Contains("textUI: Screenshot saved", session.Send("click Game/guiMain/takeScreenshotButton", "wait 2", "screen"));
        byte[] png = File.ReadAllBytes(Directory.GetFiles(media, "*.png").Single());
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));

        // the preview comes up to the middle of the screen, and its close button takes it away
        Assert.Contains("Game/guiMain/mediaHandler/gifViewerPanel (0, 0, 0)",
            session.Send("click Game/guiMain/mediaHandler/previewLastGifButton", "wait 3", "objects MessagePanel"));
        Assert.DoesNotContain("gifViewerPanel (",
            session.Send("click Game/guiMain/mediaHandler/gifViewerPanel/closeButton", "wait 3", "objects MessagePanel"));
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }
}
