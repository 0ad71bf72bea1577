using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// A new game from the title as a user starts it: the tutorial question, the name (empty, then typed), a difficulty, play.
public class NewGameTests
{
    [Fact]
    public void NewGameFromTheTitle_AsksTheTutorialQuestion_TakesTheName_AndLoadsTheVillage()
    {
        string output = StartTests.RunPlayer(out string log, BackToTitleTests.ToTheTitle.Concat(new[] {
            "click TitleMessagePanel/TitleScreenButtonsHandler/newGameButton", "wait 3", "screen",
            "click ConfirmationMessage/noButton", "wait 5",
            "click NewGameMenu/enterPlayerNameGui", "key Return", "screen",
            "click NewGameMenu/enterPlayerNameGui", "type Ada", "key Return",
            "click NewGameMenu/DifficultyTabs/EASY", "click NewGameMenu/DifficultyTabs/VERYHARD", "screen",
            "click NewGameMenu/BtnPlay", "wait 20", "screen", "objects Creature", "call DifficultyHandler.GetCurrentDifficultyChoice", "quit" }).ToArray());

        string[] screens = output.Split("> screen");
        Assert.Contains("ConfirmationMessage/questionTextUI: Your first village?", screens[1]);
        Assert.Contains("[button] ConfirmationMessage/noButton/textUINew: Skip the tutorial", screens[1]);
        // an empty name is the elder's default name
        Assert.Contains("phase: NEWGAME", screens[2]);
        Assert.Contains("[button] NewGameMenu/enterPlayerNameGui/textUi: Matus", screens[2]);
        Assert.Contains("[button] NewGameMenu/enterPlayerNameGui/textUi: Ada", screens[3]);
        // a difficulty's tab chooses it; the hardest stays shut until the elder has a mastery level
        Assert.Contains("NewGameMenu/DifficultyTabs/nameTextUI: Easy", screens[3]);
        Assert.EndsWith("EASY\n> quit\n", output);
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
    /// <summary>The splash screens, each passed by a key, up to the title.</summary>
    internal static readonly string[] ToTheTitle = { "wait 5", "key Space", "wait 6", "key Space", "wait 2" };

    /// <summary>From the village to the title: the pause menu's exit, its question answered yes, the splash passed.</summary>
    internal static readonly string[] LeaveTheVillage = { "key Escape", "wait 2", "click Game/guiMain/pauseMenu/titleScreenButton", "wait 2",
        "click ConfirmationMessage/yesButton", "wait 10", "key Space", "wait 2" };

    /// <summary>A new game from the title (after the commands given there), without the tutorial, up to the village after
    /// the intro.</summary>
    internal static System.Collections.Generic.List<string> ToTheVillage(params string[] atTheTitle)
    {
        var commands = new System.Collections.Generic.List<string>(ToTheTitle.Concat(atTheTitle)) {
            "click TitleMessagePanel/TitleScreenButtonsHandler/newGameButton", "wait 3", "click ConfirmationMessage/noButton", "wait 5",
            "click NewGameMenu/BtnPlay", "wait 20" };
        // the intro's messages, each a click to finish its text and one to go on
        for (int i = 0; i < 50; i++) commands.AddRange(new[] { "click Game/guiMain/tutorialMessage/advanceButton", "wait 2" });
        commands.Add("wait 5");
        return commands;
    }

    /// <summary>The same in a session, then, as a slow machine may still be in the intro, its messages closed until none
    /// comes for a while (the tutorial's step that waits for the camp stays whatever is clicked).</summary>
    internal static void ToTheVillage(ContinueTests.Session session, params string[] atTheTitle)
    {
        session.Send(ToTheVillage(atTheTitle).ToArray());
        for (int quiet = 0, i = 0; quiet < 3 && i < 30; i++)
        {
            string shown = session.Send("screen");
            quiet = ContinueTests.ClosePopup(session, shown) && session.Send("wait 1", "screen") != shown ? 0 : quiet + 1;
            session.Send(quiet == 0 ? "wait 2" : "wait 3");
        }
    }

    [Fact]
    public void PauseMenuExit_AsksFirst_ThenClearsTheVillageAndShowsTheTitle()
    {
        using var session = new ContinueTests.Session();
        ToTheVillage(session);
        string village = session.Send("screen");
        string asked = session.Send("key Escape", "wait 2", "click Game/guiMain/pauseMenu/titleScreenButton", "wait 2", "screen");
        string title = session.Send("click ConfirmationMessage/yesButton", "wait 10", "key Space", "wait 2", "screen");

        // the village: its starting resources (PConfig.StartingResources) in the resources bar
        Assert.Contains("phase: LEVEL", village);
        Assert.True(village.Contains("PoolResource_Berries/textUI: 10"), village); // the whole screen when it fails (once on CI)
        Assert.Contains("PoolResource_Wood/textUI: 6", village);
        Assert.Contains("ConfirmationMessage/questionTextUI: Back to the title?", asked);
        Assert.Contains("[button] ConfirmationMessage/yesButton/textUINew: Yes", asked);
        Assert.Contains("phase: TITLE", title);
        Assert.Contains("[button] TitleMessagePanel/TitleScreenButtonsHandler/playButton/textUINew: Play", title);
        Assert.DoesNotContain("PoolResource_Berries", title);
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }
}

public class ContinueTests
{
    /// <summary>The player as a user plays it, a few commands at a time, reading what came back before going on.</summary>
    internal sealed class Session : IDisposable
    {
        readonly System.Diagnostics.Process player;
        readonly System.Threading.Tasks.Task<string> errors;

        public Session(string savedFiles = null)
        {
            player = StartTests.StartPlayer(savedFiles);
            errors = player.StandardError.ReadToEndAsync();
        }

        /// <summary>Runs the commands; returns what they printed.</summary>
        public string Send(params string[] commands)
        {
            player.StandardInput.Write(string.Join("\n", commands) + "\nframes 0\n");
            player.StandardInput.Flush();
            var output = new System.Text.StringBuilder();
            string line;
            while ((line = player.StandardOutput.ReadLine()) != null && line != "> frames 0") output.AppendLine(line);
            return output.ToString();
        }

        public string Log()
        {
            Send("quit");
            Assert.True(player.WaitForExit(60000), "the player did not end");
            return errors.Result;
        }

        public void Dispose()
        {
            if (!player.HasExited) player.Kill();
            player.Dispose();
        }
    }

    internal static string Creatures(string output) => string.Join(",", Regex.Matches(output, @"C_\w+").Select(m => m.Value).OrderBy(n => n));

    /// <summary>A number as the player prints it (a position's coordinate).</summary>
    internal static double Number(string printed) => double.Parse(printed, System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>The cell ("x y") nearest the elder where the mouse over it (and its click, when asked) shows that text
    /// (a planned building's planning, a placed one's reserved cost) and, without a click, the game would place the planned
    /// building (its green: a cell that the roads do not reach shows the planning too, and a CI run clicked six such cells);
    /// when none of the 300 nearest does, the failure shows the screen.</summary>
    internal static string NearestCellShowing(Session session, string shown, bool click = false, params string[] except)
    {
        return CellsFrom(session, 0, 0).Except(except)
            .Take(300).FirstOrDefault(c => session.Send("mouse " + c, "wait 1", click ? "mouse " + c + " click" : "call BuildingPlacementHandler.CanBuildOnCurrentTerrain",
                "wait 1", "screen") is string seen && seen.Contains(shown) && (click || seen.Contains("\nTrue\n")))
            ?? throw new Xunit.Sdk.XunitException("no cell shows " + shown + ":\n" + session.Send("screen"));
    }

    /// <summary>The map's cells ("x y"), the nearest to the point (x, y) first.</summary>
    internal static System.Collections.Generic.IEnumerable<string> CellsFrom(Session session, double x, double y)
    {
        return Regex.Matches(session.Send("objects MapTerrain"), @"terrainPrefab \((-?[\d.]+), (-?[\d.]+),")
            .Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).OrderBy(c => Distance(c, x, y));
    }

    /// <summary>How far the cell ("x y") is from the point (x, y).</summary>
    internal static double Distance(string cell, double x, double y)
    {
        string[] at = cell.Split(' ');
        return Math.Sqrt(Math.Pow(Number(at[0]) - x, 2) + Math.Pow(Number(at[1]) - y, 2));
    }

    /// <summary>A new village (after the commands given at the title) up to the end of its first turn (the first that is
    /// saved); returns the screen and creatures then.</summary>
    internal static string FirstTurn(Session session, params string[] atTheTitle)
    {
        BackToTitleTests.ToTheVillage(session, atTheTitle);
        PlaceTheCamp(session);
        // two clicks on the elder's last words, then the turn
        session.Send("click Game/guiMain/tutorialMessage/advanceButton", "wait 2", "click Game/guiMain/tutorialMessage/advanceButton", "wait 2");
        string left = PassTurn(session) + session.Send("objects Creature");
        Assert.True(left.Contains("TurnUI/text1UI: 07"), left);
        return left;
    }

    /// <summary>The village's first dwelling, the camp, placed as the game asks at its start.</summary>
    internal static void PlaceTheCamp(Session session)
    {
        // the first dwelling goes where the planning shows what it gives (its 4 pips), clicked at once: a pip walking onto
        // the cell takes the mouse and the click (a CI run clicked three cells twice each and no camp stood), so each try
        // takes the next cell that shows it. The camp is looked for among the buildings, as the log's "Camp is built" did
        // not show on another CI run (an unlock clears the log's queue), with the mouse off the map, as the planned camp
        // follows the mouse over any cell (a CI run took it for the built one)
        var cells = new System.Collections.Generic.List<string>();
        string built = "";
        for (int i = 0; i < 6 && !built.Contains("B_Bivacco"); i++)
        {
            cells.Add(NearestCellShowing(session, "outResourcesPivotTr/resourcePopUp0/textUI: 4", false, cells.ToArray()));
            built = session.Send("mouse " + cells[^1] + " click", "wait 3", "mouse 99 99", "wait 1", "objects Building");
        }
        Assert.True(built.Contains("B_Bivacco"), string.Join(", ", cells) + "\n" + session.Send("screen", "objects Creature"));
    }

    /// <summary>Places a building chosen by `choose` on the nearest cell where its planning shows that text; returns the
    /// cell. A pip walking onto the cell takes the click (as in FirstTurn), which places nothing, so the building is
    /// chosen again for the next cell; the buildings are counted to tell, as a reserved cost may show late.</summary>
    internal static string Place(Session session, Action choose, string shown, string building, params string[] except)
    {
        int Placed() => Regex.Matches(session.Send("mouse 99 99", "wait 1", "objects Building"), building).Count;
        int before = Placed();
        var tried = new System.Collections.Generic.List<string>(except);
        for (int i = 0; i < 4; i++)
        {
            choose();
            tried.Add(NearestCellShowing(session, shown, false, tried.ToArray()));
            Click(session, tried[^1]);
            if (Placed() > before) return tried[^1];
        }
        throw new Xunit.Sdk.XunitException(building + " not placed on " + string.Join(", ", tried) + ":\n" + session.Send("screen", "objects Creature"));
    }

    /// <summary>Two berry bushes placed where their planning shows their 2 berries (not on the cells given), whose workers
    /// keep the four pips fed over many turns; returns their cells.</summary>
    internal static System.Collections.Generic.List<string> BerryBushes(Session session, params string[] except)
    {
        var bushes = new System.Collections.Generic.List<string>();
        for (int i = 0; i < 2; i++)
            bushes.Add(Place(session, () => Choose(session, "Food", "BerriesBush"), "outResourcesPivotTr/resourcePopUp0/textUI: 2", "B_BerriesBush",
                except.Concat(bushes).ToArray()));
        return bushes;
    }

    /// <summary>Chooses a building in the build menu: its type, the type's kind when the type has several, the building.</summary>
    internal static void Choose(Session session, string type1, string building, string type2 = null)
    {
        const string viewer = "click Game/buildingViewer/";
        session.Send("mouse 0 0", viewer + "buildingType1ButtonsPivot/BuildingType1_Button_" + type1, "wait 1",
            type2 == null ? "wait 0" : viewer + "buildingType2ButtonsPivot/BuildingType2_Button_" + type2, "wait 1",
            viewer + "buildingButtonsPivot/Building_Column_" + building + "/BuildingsPivot/Building_Button_" + building, "wait 1");
    }

    /// <summary>Clicks a cell ("x y"), the mouse coming onto it from off the map; returns the screen then.</summary>
    internal static string Click(Session session, string cell)
    {
        return session.Send("mouse 0 0", "wait 1", "mouse " + cell, "wait 1", "mouse " + cell + " click", "wait 2", "screen");
    }

    /// <summary>The right button on a cell ("x y") or a pip (its path): its side menu, and a pip's details; returns the
    /// screen then.</summary>
    internal static string RightButton(Session session, string target)
    {
        return session.Send("mouse 0 0", "wait 1", "mouse " + target, "wait 1", "key Mouse1", "wait 2", "screen");
    }

    /// <summary>The right button on a cell or a pip, pressed again (up to five times) until the screen then, or what the
    /// `look` command prints, shows that text: a pip walking past, or standing nearer the pointer, takes it; returns
    /// what was printed last.</summary>
    internal static string RightButtonUntil(Session session, string target, string shown, string look = null)
    {
        string seen = "";
        for (int i = 0; i < 5 && !seen.Contains(shown); i++)
        {
            seen = RightButton(session, target);
            if (look != null) seen = session.Send(look);
        }
        return seen;
    }

    /// <summary>Opens the side menu of a cell ("x y") or a pip (its path) with its right button and clicks the action
    /// there; returns the screen the given seconds later. The button is pressed again until the menu offers the action
    /// (the pips of a burnt camp stand around its ruins, and a CI run's clearing took no worker).</summary>
    internal static string SideAction(Session session, string target, string action, int seconds = 3)
    {
        RightButtonUntil(session, target, "/SideAction_" + action + " ", "objects SideActionButton");
        return session.Send("click RadialBuildingActionMenu/SideAction_" + action, "wait " + seconds, "screen");
    }

    /// <summary>Passes the turn (the first press warns of the idle pips, the second passes it), then waits for the next day,
    /// closing what shows over the village (before the presses too, as a hint's frame would take them); returns the screen
    /// then. A turn's length varies from map to map (a CI run saw no next day after 140 s), and a popup may take the
    /// presses, which are made again when the day stays with nothing shown.</summary>
    internal static string PassTurn(Session session)
    {
        string shown = session.Send("screen"), day = Regex.Match(shown, @"TurnUI/text1UI: \d+").Value;
        CloseAll(session, shown, 20, 1);
        shown = session.Send("key Space", "wait 2", "key Space", "wait 70", "screen");
        for (int i = 1; i < 40; i++)
        {
            bool closed = ClosePopup(session, shown);
            if (!closed && !(day != "" && shown.Contains(day))) break;
            if (!closed && i % 10 == 0) session.Send("key Space", "wait 2", "key Space", "wait 20");
            shown = session.Send("wait 3", "screen");
        }
        return shown;
    }

    /// <summary>Closes what shows (ClosePopup) until nothing does, at most the given times, waiting the given seconds
    /// after each; returns the screen then.</summary>
    internal static string CloseAll(Session session, string shown, int tries, int seconds)
    {
        for (int i = 0; i < tries && ClosePopup(session, shown); i++) shown = session.Send("wait " + seconds, "screen");
        return shown;
    }

    /// <summary>The screen with the game log open (closed again after).</summary>
    internal static string GameLog(Session session)
    {
        return session.Send("click Game/gameLogGUI/toggleActionButton", "wait 1", "screen", "click Game/gameLogGUI/toggleActionButton");
    }

    /// <summary>Closes what shows over the village (the elder's message, a hint (going to the next), the prophecy, the
    /// event's panel, an event's choice, taking its first, an unlock, an exploration's results) or a risk's roll waiting
    /// for its button; false when none of them shows.</summary>
    internal static bool ClosePopup(Session session, string screen)
    {
        string button = screen.Contains("tutorialMessage/textUI") ? "Game/guiMain/tutorialMessage/advanceButton"
            : screen.Contains("tutorialFramePanel/tutorialTitleTextUI") ? "InstructionsHandler/tutorialFramePanel/NextButton"
            : screen.Contains("EventsTreeMenu/seasonPrefab") ? "Game/EventsTreeMenu/closeButton"
            : screen.Contains("choiceMessage/questionTextUI") ? "Game/choiceMessage/uiChoices/item(Clone)/actionButton"
            : screen.Contains("eventNameTextUI") ? "Game/eventGui/actionButton"
            : screen.Contains("UnlockMessage/unlockTextUI") ? "UnlockMessage/FocusGroup/CloseButton"
            : screen.Contains("ExplorationResultPanelUI/") ? "Game/guiMain/ExplorationResultPanelUI/closeButton"
            : Regex.Match(session.Send("objects ActionButton"), @"\S*/BattleUI/rollButton") is var roll && roll.Success ? roll.Value : null;
        if (button != null) session.Send("click " + button);
        return button != null;
    }

    /// <summary>The game slot's play, then the narrator's messages: the saved village's screen, creatures and buildings.</summary>
    internal static string FromTheSlot(Session session)
    {
        var commands = new System.Collections.Generic.List<string> { "click CurrentSlotMenu/BtnPlay", "wait 10" };
        for (int i = 0; i < 6; i++) commands.AddRange(new[] { "click Game/guiMain/tutorialMessage/advanceButton", "wait 2" });
        commands.AddRange(new[] { "wait 10", "screen", "objects Creature", "objects Building" });
        return session.Send(commands.ToArray());
    }

    [Fact]
    public void AVillageLeftAfterItsFirstTurn_ComesBackTheSameFromTheTitlesPlay()
    {
        using var session = new Session();
        string left = FirstTurn(session);
        string berries = Regex.Match(left, @"PoolResource_Berries/textUI: \d+").Value;

        string slot = session.Send(BackToTitleTests.LeaveTheVillage.Concat(new[] { "click TitleMessagePanel/TitleScreenButtonsHandler/playButton", "wait 5", "screen" }).ToArray());
        // the game slot tells the saved village: its day, pips and buildings
        Assert.Contains("phase: CurrentGameSlot", slot);
        Assert.Contains("CurrentSlotMenu/CurrentProgress/turnUI/text1UI: 07", slot);
        Assert.Contains("CurrentSlotMenu/CurrentProgress/pipsUI/textUI: 4", slot);
        Assert.Contains("CurrentSlotMenu/CurrentProgress/buildingsUI/textUI: 1", slot);

        string back = FromTheSlot(session);
        Assert.Contains("phase: LEVEL", back);
        Assert.Contains("TurnUI/text1UI: 07", back);
        Assert.Contains(berries, back);
        Assert.Equal(Creatures(left), Creatures(back));
        Assert.Contains("B_Bivacco", back);
        // a building planned and placed there (its feedback one the first village's clear left): only it stands beside the camp
        Place(session, () => Choose(session, "Raw", "WoodCollector"), "outResourcesPivotTr/resourcePopUp0/textUI: 2", "B_WoodCollector");
        Assert.Equal(2, Regex.Matches(session.Send("mouse 99 99", "wait 1", "objects Building"), @"/B_\w+ ").Count);
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }
}

// The program ended by its quit in a village, then started again: the village and the profile saved on quitting come
// back; a damaged slot, then, is taken as the code takes a load bug.
public class RestartTests
{
    [Fact]
    public void AVillageSavedWhenTheProgramQuits_ComesBackAfterARestart_AndADamagedSlotLeadsBackToTheTitle()
    {
        string savedFiles = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tribecode-restart-" + System.IO.Path.GetRandomFileName());
        string slot = System.IO.Path.Combine(savedFiles, "game0.age");
        string left;
        DateTime savedBefore;
        using (var session = new ContinueTests.Session(savedFiles))
        {
            left = ContinueTests.FirstTurn(session);
            savedBefore = System.IO.File.Exists(slot) ? System.IO.File.GetLastWriteTimeUtc(slot) : DateTime.MinValue;
            session.Log(); // quit
        }
        Assert.True(System.IO.File.Exists(slot) && System.IO.File.GetLastWriteTimeUtc(slot) > savedBefore, "the quit saved the village");

        using var restarted = new ContinueTests.Session(savedFiles);
        string profile = restarted.Send(BackToTitleTests.ToTheTitle.Concat(new[] { "click TitleMessagePanel/TitleScreenButtonsHandler/playButton", "wait 5", "screen" }).ToArray());
        // the profile came back too: the slot shows its play time (a fresh one's is 0h 00m)
        Assert.Matches(@"CurrentSlotMenu/UIPlayTime/textUI: 0h 0[1-9]m", profile);
        string back = ContinueTests.FromTheSlot(restarted);
        Assert.Contains("TurnUI/text1UI: 07", back);
        Assert.Contains(Regex.Match(left, @"PoolResource_Berries/textUI: \d+").Value, back);
        Assert.Equal(ContinueTests.Creatures(left), ContinueTests.Creatures(back));
        Assert.Contains("B_Bivacco", back);
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), restarted.Log());

        // the slot cut to half its bytes: its Play reports the load's error and goes back to the title
        byte[] saved = System.IO.File.ReadAllBytes(slot);
        System.IO.File.WriteAllBytes(slot, saved.Take(saved.Length / 2).ToArray());
        using var damaged = new ContinueTests.Session(savedFiles);
        damaged.Send(BackToTitleTests.ToTheTitle.Concat(new[] { "click TitleMessagePanel/TitleScreenButtonsHandler/playButton", "wait 5" }).ToArray());
        Assert.Contains("phase: TITLE", ContinueTests.FromTheSlot(damaged));
        Assert.Contains("Sending error report: Error while loading game state.", damaged.Log());
    }
}

// Deleting the saved game from the title (its question answered yes), then a new game from the empty slot. The Steam
// stand-in's user is logged on: the game's score goes to its leaderboard, and the story started is Steam's achievement.
public class DeleteGameTests
{
    [Fact]
    public void DeletingTheSavedVillage_ShowsItsScoreAndTheHighscores_EmptiesTheSlot_AndANewGameStartsAFreshVillage()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        session.Send(BackToTitleTests.LeaveTheVillage);
        Assert.Contains("ConfirmationMessage/questionTextUI: Delete the saved village?",
            session.Send("click TitleMessagePanel/TitleScreenButtonsHandler/deleteGameButton", "wait 2", "screen"));
        // the game's end: its score (here only the difficulty counts), then the highscores, each closed by the user
        string end = session.Send("click ConfirmationMessage/yesButton", "wait 10", "screen");
        Assert.Contains("Game/guiMain/endGameUnlockMenu/namesTr/row10/textUI: Difficulty", end);
        string scores = session.Send("click Game/guiMain/endGameUnlockMenu/SelectableFocusGroup/CloseButton", "wait 5", "screen");
        Assert.Contains("Game/highScoreHandler/screen/dropdownElder/valueText: Matus", scores);
        Assert.Contains("Game/highScoreHandler/screen/highscoreInstance0/nameText: Player", scores);
        Assert.Contains("highscoreInstance0/scoreText: " + Regex.Match(end, @"totScoreUI/textUI: (\d+)").Groups[1].Value + "\n", scores);
        Assert.DoesNotContain("endGameUnlockMenu/namesTr", scores);
        // the slot has no game left: no progress shown, and its play button starts a new game
        string slot = session.Send("click Game/highScoreHandler/screen/SelectableFocusGroup/CloseButton", "wait 5",
            "click TitleMessagePanel/TitleScreenButtonsHandler/playButton", "wait 5", "screen");
        Assert.Contains("phase: CurrentGameSlot", slot);
        Assert.DoesNotContain("CurrentProgress", slot);
        Assert.DoesNotContain("highScoreHandler/screen/dropdown", slot);
        // a fresh village: the starting pips only, none of the first village's left, and no building
        string fresh = session.Send("click CurrentSlotMenu/BtnPlay", "wait 5", "click NewGameMenu/BtnPlay", "wait 20", "screen", "objects Creature", "objects Building");
        Assert.Contains("Game/guiMain/tutorialMessage/textUI: Long ago", fresh);
        Assert.Equal(4, Regex.Matches(fresh, @"WorldReposition/C_Pip_\w+ ").Count);
        Assert.DoesNotContain("B_Bivacco", fresh);
        string log = session.Log();
        Assert.Contains("Completed achievement: StoryStarted\n[Steam] Achievement set: StoryStarted\n", log);
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), log);
    }
}
