/*
 * Drives game rules directly, without the running scene. The static constructor builds the config
 * and an inactive Game once, and OpenSaves points Game._instance at it with two fresh JSON save
 * systems in a temporary folder. The save tests write through SavedDict and SavedList, flush,
 * reopen the folder with loading and read back into new instances, while the pool, sheet and
 * calendar tests touch no files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Rules the game's jobs rest on, through the first commit's code: the saved collections over the game and profile
// save files, a save slot's values, the resource pools' reservations, the design sheets' cell parsing and the season calendar.
[Collection("Engine")]
public class RulesTests
{
    static readonly Game game;

    /// <summary>
    /// Runs once before the first test, so the config and the GameSpeed object exist for every test
    /// here.
    /// </summary>
    static RulesTests()
    {
        new GameObject("Config", typeof(GConfig), typeof(DConfig));
        GConfig.Define();
        // The game object stays inactive: its Awake (the whole scene's start) never runs; the rules only need
        // Game.I and the fields the start would have set.
        var gameObject = new GameObject("Game");
        gameObject.SetActive(false);
        game = gameObject.AddComponent<Game>();
        new GameObject("GameSpeed", typeof(GameSpeedHandler));
    }

    /// <summary>
    /// Points the save files at folder and gives the shared game new game and profile systems on
    /// slot 1; a second call with load true after Save reads back what was written.
    /// </summary>
    static void OpenSaves(string folder, bool load)
    {
        ApplicationHost.PersistentDataPath = folder;
        Game._instance = game;
        game.saveSystemGame = new JSONSaveSystem();
        game.saveSystemGame.Initialise("game", 1, true, true);
        game.saveSystemProfile = new JSONSaveSystem();
        game.saveSystemProfile.Initialise("profile", 1, true, true);
        if (load)
        {
            game.saveSystemGame.Load();
            game.saveSystemProfile.Load();
        }
    }

    [Fact]
    public void SavedCollections_ComeBackFromTheirOwnSaveFile()
    {
        string folder = Path.Combine(Path.GetTempPath(), "tribecode-rules-" + Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        OpenSaves(folder, false);

        // A value of 0 and an empty string are stored on purpose, so the round trip shows neither
        // is dropped.
        var points = new SavedDict<int, int>("rhP");
        points.SetValues(new Dictionary<int, int> { { 3, 40 }, { 7, 0 } });
        points.Save();
        var elders = new SavedDict<int, ElderDefinition.SaveData>("eld_add", saveInBitMask: false);
        elders.SetValues(new Dictionary<int, ElderDefinition.SaveData> { { 2, new ElderDefinition.SaveData { reachedMasteryLevel = 5 } } });
        elders.Save();
        var paths = new SavedList<string>("chosenPaths");
        paths.SetValues(new List<string> { "fire", "", "stone" });
        paths.Save();

        // Each collection writes its name plus n into one save only: rhP into the game save,
        // eld_add into the profile save.
        Assert.True(game.saveSystemGame.HasKey("rhPn"));
        Assert.False(game.saveSystemProfile.HasKey("rhPn"));
        Assert.True(game.saveSystemProfile.HasKey("eld_addn"));
        Assert.False(game.saveSystemGame.HasKey("eld_addn"));
        game.saveSystemGame.Save();
        game.saveSystemProfile.Save();

        OpenSaves(folder, true);
        var loadedPoints = new SavedDict<int, int>("rhP");
        loadedPoints.Load();
        // Pre-filled with an entry that was never saved: the equality check shows GetValues
        // replaces the target's contents instead of merging.
        var pointsBack = new Dictionary<int, int> { { 99, 99 } };
        loadedPoints.GetValues(pointsBack);
        var loadedElders = new SavedDict<int, ElderDefinition.SaveData>("eld_add", saveInBitMask: false);
        loadedElders.Load();
        var eldersBack = new Dictionary<int, ElderDefinition.SaveData>();
        loadedElders.GetValues(eldersBack);
        var loadedPaths = new SavedList<string>("chosenPaths");
        loadedPaths.Load();
        loadedPaths.GetValues(out List<string> pathsBack);
        // evtr was never saved, so loading it yields nothing and GetValues empties the pre-filled
        // dictionary.
        var never = new SavedDict<int, bool>("evtr");
        never.Load();
        var neverBack = new Dictionary<int, bool> { { 1, true } };
        never.GetValues(neverBack);

        Assert.Equal(new Dictionary<int, int> { { 3, 40 }, { 7, 0 } }, pointsBack);
        Assert.Equal(5, Assert.Single(eldersBack).Value.reachedMasteryLevel);
        Assert.Equal(new[] { "fire", "", "stone" }, pathsBack);
        Assert.Empty(neverBack);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void ASlotWithoutASaveFile_HoldsNoneOfThePreviousSlotsValues()
    {
        string folder = Path.Combine(Path.GetTempPath(), "tribecode-rules-" + Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        OpenSaves(folder, false);
        game.saveSystemProfile.SetBool("has_available_data", true);
        game.saveSystemProfile.Save();

        // Slot 2 has no file, and its load leaves the flag false instead of keeping slot 1's true;
        // switching back reads slot 1's file again.
        game.saveSystemProfile.ForceSlotAndLoad(2);
        Assert.False(game.saveSystemProfile.GetBool("has_available_data"));
        game.saveSystemProfile.ForceSlotAndLoad(1);
        Assert.True(game.saveSystemProfile.GetBool("has_available_data"));
        Directory.Delete(folder, true);
    }

    [Fact]
    public void ResourcePool_ReservesOnlyWhatIsAvailable_AndSpendsOnlyWhatIsReserved()
    {
        // The ResourceType needs only an ID here; the pool starts at 10 with nothing reserved.
        var wood = ScriptableObject.CreateInstance<ResourceType>();
        wood.ID = 12;
        var pool = new ResourcesContainer(wood);
        pool.ForceCurrentValue(10);

        // Reserving 4 leaves 6 available, so the 7 is refused whole, not reserved in part.
        pool.Reserve(4);
        pool.Reserve(7);          // only 6 left: refused
        Assert.Equal(6, pool.Available);
        Assert.False(pool.Has(7));

        pool.Unreserve(5);        // only 4 reserved: refused
        pool.Unreserve(1);
        Assert.Equal(3, pool.reservedValue);

        pool.CommitReserved(4);   // more than reserved: refused
        // Committing 2 of the 3 reserved spends them from both: current 8, reserved 1, available 8
        // - 1 = 7.
        pool.CommitReserved(2);
        Assert.Equal(8, pool.currentValue);
        Assert.Equal(1, pool.reservedValue);
        Assert.Equal(7, pool.Available);

        // RemoveDirectly leaves the reservation alone: current 8 - 3 = 5, less the 1 reserved,
        // gives 4.
        pool.RemoveDirectly(3);
        Assert.Equal(4, pool.Available);
        Assert.Equal(8, pool.CurrentWithoutAdded);   // the turn's start less what was spent

        // ClearToday drops the last reserved 1, so all 5 are available; the save data carries the
        // resource's ID.
        pool.ClearToday();
        Assert.Equal(5, pool.Available);
        Assert.Equal(wood.ID, pool.saveData.defid);
    }

    [Fact]
    public void DesignSheetCells_ParseAsNumbersAndFlags()
    {
        string[,] grid = Cat.CSVReader.SplitCSVGrid("KEY,ENABLED,COST,SCALE,NOTE\nHut,x,12,1.5,a\nFarm,-,,,b\nMill,,7x,0.25,c\nWell,x,3,1,");

        Assert.True(CSVAssetInterpreter.ParseBool(grid[1, 1]));
        Assert.False(CSVAssetInterpreter.ParseBool(grid[2, 1]));
        // Turning dashIsFalse off flips the same cell's result, so its false above comes from the
        // dash rule alone.
        Assert.True(CSVAssetInterpreter.ParseBool(grid[2, 1], dashIsFalse: false));
        Assert.False(CSVAssetInterpreter.ParseBool(grid[3, 1]));
        Assert.False(CSVAssetInterpreter.ParseBool(grid[4, 4]));
        Assert.Equal(12, CSVAssetInterpreter.ParseInt(grid[1, 2]));
        Assert.Equal(0, CSVAssetInterpreter.ParseInt(grid[2, 2]));
        Assert.Throws<System.FormatException>(() => CSVAssetInterpreter.ParseInt(grid[3, 2]));
        Assert.Equal(1.5f, CSVAssetInterpreter.ParseFloat(grid[1, 3]));
        Assert.Equal(0f, CSVAssetInterpreter.ParseFloat(grid[2, 3]));
        Assert.Equal(0.25f, CSVAssetInterpreter.ParseFloat(grid[3, 3]));
    }

    [Fact]
    public void SeasonCalendar_CountsEnabledPeriodsByYear()
    {
        Game._instance = game;
        // The enabled periods give turns 0-2 spring and 3-4 apocalypse in year 0, then 5-8 spring
        // in year 1; the disabled spring takes no turns.
        var calendar = new SeasonPeriodList
        {
            Periods = new[]
            {
                new SeasonPeriod { Year = 0, Season = Season.SPRING, Turns = 3 },
                new SeasonPeriod { Year = 0, Season = Season.SPRING, Turns = 5, Disabled = true },
                new SeasonPeriod { Year = 0, Season = Season.APOCALYPSE, Turns = 2 },
                new SeasonPeriod { Year = 1, Season = Season.SPRING, Turns = 4 },
            }
        };

        Assert.Equal(new[] { 0, 0, 0, 0, 1, 1 }, new[] { 0, 2, 3, 4, 5, 8 }.Select(calendar.YearAt));
        Assert.Equal(Season.APOCALYPSE, calendar.SeasonAt(4));
        Assert.Equal(Season.SPRING, calendar.SeasonAt(5));
        // Days count from 0: turn 4 is day 1 of the apocalypse and day 4 of year 0; turn 7 is day
        // 2 of year 1, with turns 7 and 8 left in its season.
        Assert.Equal(1, calendar.DayInSeasonAt(4));
        Assert.Equal(4, calendar.DayInYearAt(4));
        Assert.Equal(2, calendar.DayInYearAt(7));
        Assert.Equal(2, calendar.DaysToNextSeasonAt(7));
        // Only enabled periods count: two seasons in year 0, 3 + 2 + 4 = 9 turns, 14 with the
        // disabled 5, 7 without the apocalypse's 2.
        Assert.Equal(2, calendar.NSeasonsInYear(0));
        Assert.Equal(4, calendar.TotalTurnsInYearAt(7));
        Assert.Equal(9, calendar.TotalTurns());
        Assert.Equal(14, calendar.TotalTurns(considerDisabledToo: true));
        Assert.Equal(7, calendar.TotalTurns(skipApocalypse: true));
        Assert.Equal(Season.SPRING, calendar.SeasonAt(30)); // past the end: the last period
    }
}
