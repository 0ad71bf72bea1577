using System.Text.RegularExpressions;
using Xunit;

// Passing turns as a user does: the pass-turn key (a first press shows the warning of idle pips, a second passes the
// turn) or the next-day button (then the confirming one); presses while a turn passes do nothing more.
public class PassTurnTests
{
    [Fact]
    public void Turns_MoveTheDay_ThePipsEatTheBerries_PressesMidTurnPassNoMore_AndAutumnFollowsSummersDays()
    {
        using var session = new ContinueTests.Session();
        Assert.Contains("PoolResource_Berries/textUI: 6", ContinueTests.FirstTurn(session)); // day 07: the four pips ate four of ten
        string warned = session.Send("key Space", "wait 2", "screen");
        Assert.Contains("Game/NextTurnWarningUI/warningTextUI: Some pips have no work", warned);
        Assert.Contains("TurnUI/text1UI: 07", warned);

        string second = session.Send("key Space", "wait 1", "key Space", "wait 1", "key Space", "wait 70", "screen");
        Assert.Contains("TurnUI/text1UI: 08", second);
        Assert.Contains("TurnUI/text2UI: Summer", second);
        Assert.Contains("PoolResource_Berries/textUI: 2", second);
        // the day's messages in the game log: two pips have no berries left for the next meal
        Assert.Equal(2, Regex.Matches(second, @"Game/gameLogGUI/instancePrefab\(Clone\)/textUI: \w+: Hungry").Count);
        // the unlock and the hints it showed closed, a third turn by the next-day button and the confirming one: the game
        // started 22 days into YearData's seasons (spring's 12 and summer's 18 days), so the autumn comes on day 09
        ContinueTests.CloseAll(session, second, 15, 2);
        string third = session.Send("click Game/guiMain/nextDayButton", "wait 2", "click Game/guiMain/confirmNextTurnPanel/confirmButton", "wait 70", "screen");
        Assert.Contains("TurnUI/text1UI: 09", third);
        Assert.Contains("TurnUI/text2UI: Autumn", third);
        // the scale shown (Heat) tells its threat on hover: its start value, 1 (low)
        Assert.Contains("Game/toolTipPopUp/textUI: Threat: low", session.Send("mouse UIScaleBalance_Heat", "wait 2", "screen"));
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }
}

// The autumn's arrival (day 10 into 11) brings the elder's vision: the event's panel, the vision's words, the prophecy
// (its seasons, its first page's on its tab) that the user closes, then the turns go on.
public class VisionTests
{
    [Fact]
    public void TheAutumnsVision_ShowsTheProphecy_AndOnceItIsClosedTheTurnsGoOn()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        ContinueTests.PassTurn(session);
        ContinueTests.PassTurn(session);
        Assert.Contains("TurnUI/text1UI: 10", ContinueTests.PassTurn(session));
        Assert.Contains("Game/eventGui/eventNameTextUI/textUI: Autumn", session.Send("key Space", "wait 2", "key Space", "wait 70", "screen"));
        string shown = "", now = "", firstPage = null, lists = "";
        for (int i = 0; i < 80 && !(now.Contains("TurnUI/text1UI: 11") && !now.Contains("tutorialMessage/textUI")); i++)
        {
            now = session.Send("wait 5", "screen");
            // the prophecy opens on the page of the days to come; once its words are done, its first page's tab shows the
            // first days' seasons
            if (firstPage == null && now.Contains("EventsTreeMenu/seasonPrefab") && !now.Contains("tutorialMessage/textUI"))
            {
                now = firstPage = session.Send("click Game/EventsTreeMenu/tabGroupPages/page", "wait 2", "screen");
                // its lists' tabs: the branching list's shows that list's panel, the first tab puts it away again
                lists = session.Send("click Game/EventsTreeMenu/tabGroup/branchingListButton", "wait 2", "objects UIPanel",
                    "click Game/EventsTreeMenu/tabGroup/noListButton", "wait 2", "objects UIPanel");
            }
            shown += now;
            ContinueTests.ClosePopup(session, now);
        }
        Assert.Contains("tutorialMessage/textUI: But I have seen the days before it too", shown);
        Assert.Contains("Game/EventsTreeMenu/seasonPrefab/nameUI: Winter", shown);
        Assert.Contains("Game/EventsTreeMenu/tabGroupPages/page/number: I", firstPage);
        Assert.Contains("Game/EventsTreeMenu/seasonPrefab/nameUI: Spring", firstPage);
        Assert.Single(Regex.Matches(lists, "EventsTreeMenu/branchingListPanel "));
        Assert.Matches("branchingListPanel [^>]*> click Game/EventsTreeMenu/tabGroup/noListButton", lists);
        Assert.Contains("tutorialMessage/textUI: Close the prophecy", shown);
        string next = ContinueTests.PassTurn(session);
        Assert.Contains("TurnUI/text1UI: 12", next);
        Assert.DoesNotContain("ERROR DETECTED", next);
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }
}
