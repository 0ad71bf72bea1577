/*
 * Scores the running game from its figures, multipliers and the difficulty's threat modifier,
 * keeps that snapshot as the slot's progress in the save system, and fills the highscores screen
 * through a filter. Initialise must run first, setting the save system, score keeper and filter.
 * EndGameAndWaitForCloseCO posts the game's score, points the filter at its leaderboard, shows it
 * and waits for the screen to close.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Computes the score of the current game, keeps it in the profile save as the progress of the game in its slot,
/// posts it to the leaderboards at the end of a game and fills the highscores screen with the filtered leaderboard.
/// </summary>
public class HighscoreHandler : MonoBehaviour
{
    public static bool VERBOSE = false;
    private const string GAME_PROGRESS_KEY = "highscore_game_progress";

    public HighscoresScreen screen;
    public OnlineScoreKeeper onlineScoreKeeper;

    private ISaveSystem saveSystem;
    private HighScore currentHighscore;

    public HighscoreFilter CurrentFilter { get; private set; }

    public void Initialise(ISaveSystem saveSystem)
    {
        this.saveSystem = saveSystem;
        // Falls back to a keeper on this GameObject when none was assigned.
        if (onlineScoreKeeper == null) onlineScoreKeeper = this.GetOrAddComponent<OnlineScoreKeeper>();

        // Starts on the player's own scores for the current difficulty, speed, elder and version.
        CurrentFilter = new HighscoreFilter(HighscoreSource.Personal,
            HighScore.DifficultyToLeaderboardTag(Game.I.difficultyHandler.GetCurrentDifficultyChoice()),
            Game.I.gameSpeedHandler.CurrentSpeedChoice,
            Game.I.elderDefinitionHandler.GetCurrentElderDefinition().ID,
            VersionChecker.UNIQUE_VERSION);
        screen.Initialise();
    }

    public float GetMultiplier(ScoreType scoreType)
    {
        return GConfig.I.ScoreParams.GetMultiplier(scoreType);
    }

    public HighScore RetrieveCurrentGameScore()
    {
        Game game = Game.I;
        StatisticsHandler stats = game.statisticsHandler;
        HighScore hs = new HighScore
        {
            playerName = string.IsNullOrEmpty(game.playerGameDetails.personaName) ? game.playerGameDetails.playerElderName : game.playerGameDetails.personaName,
            timestamp = DateTime.UtcNow.Ticks,
            elderKey = game.elderDefinitionHandler.GetCurrentElderDefinition().ID,
            difficultyTag = HighScore.DifficultyToLeaderboardTag(game.difficultyHandler.GetCurrentDifficultyChoice()),
            speed = game.gameSpeedHandler.CurrentSpeedChoice,
            uniqueVersion = VersionChecker.UNIQUE_VERSION,
            masteryLevel = game.playerGameDetails.saveData.masteryLevel,
            day = Game.CurrentDay,
            turn = Game.CurrentTurn,
            win = game.saveData.gameWon ? 1 : 0,
            doomsdayCalled = game.eventController.apocalypseController.DoomsdayIsCalled(),
            totResearchUnlocked = (int)stats.GetValue(StatisticScope.Game, StatisticType.N_BUILDINGS_RESEARCHED, StatisticsHandler.TOTAL),
            totEventsPrevented = (int)stats.GetValue(StatisticScope.Game, StatisticType.N_EVENTS_PREVENTED, StatisticsHandler.TOTAL),
            totResourcesCollected = (int)stats.GetValue(StatisticScope.Game, StatisticType.N_RESOURCES_PRODUCED, StatisticsHandler.TOTAL),
            totPipsCurrent = game.pipsHandler.NAlivePips,
            totBuildingsCurrent = game.buildingsHandler.NExistingBuildings,
        };
        hs.score = ComputeScore(hs);
        return hs;
    }

    public int ComputeCurrentGameScore()
    {
        return RetrieveCurrentGameScore().score;
    }

    // The figures times their multipliers, raised by the difficulty, as the end game menu counts them.
    private int ComputeScore(HighScore hs)
    {
        int totScore = 0;
        for (int i = 0; i < (int)ScoreType.COUNT; i++)
        {
            // Each figure is rounded on its own: 7 turns at 1.4 add 10.
            totScore += Mathf.RoundToInt(hs.GetValue((ScoreType)i) * GetMultiplier((ScoreType)i));
        }
        // The bonus truncates toward zero: 120 with a modifier of 1.5 gives 120 + 60 = 180; a
        // modifier of 1 adds nothing.
        return totScore + (int)(totScore * (Game.I.difficultyHandler.DifficultyThreatModifier - 1f));
    }

    public void SaveGameProgress()
    {
        // Each call overwrites the single stored snapshot with the game's figures as they are now.
        saveSystem.SetSerialized(GAME_PROGRESS_KEY, RetrieveCurrentGameScore());
    }

    public HighScore LoadGameProgress(int slot = -1)
    {
        // A negative slot reads from the save system's current slot; otherwise that slot is loaded
        // first.
        if (slot >= 0) saveSystem.ForceSlotAndLoad(slot);
        return saveSystem.GetSerializedOrNew<HighScore>(GAME_PROGRESS_KEY);
    }

    /// <summary>
    /// Each setter copies the filter, changes one field and stores it back; the change shows at the
    /// next ShowHighScores.
    /// </summary>
    public void SetHighScoreDifficulty(string difficultyTag) { var f = CurrentFilter; f.DifficultyTag = difficultyTag; CurrentFilter = f; }
    public void SetHighScoreSource(HighscoreSource source) { var f = CurrentFilter; f.Source = source; CurrentFilter = f; }
    public void SetHighScoreElder(int elderDefID) { var f = CurrentFilter; f.ElderDefID = elderDefID; CurrentFilter = f; }
    public void SetHighScoreSpeed(GameSpeedChoice speed) { var f = CurrentFilter; f.Speed = speed; CurrentFilter = f; }
    public void SetHighScoreVersion(int version) { var f = CurrentFilter; f.actualUniqueVersion = version; CurrentFilter = f; }

    public void ShowHighScores()
    {
        StartCoroutine(ShowHighScoresCO());
    }

    private IEnumerator ShowHighScoresCO()
    {
        // Emptied first so the old rows don't stay up while the fetch waits.
        screen.ClearHighscores();
        HighscoreResult result = new HighscoreResult();
        yield return onlineScoreKeeper.GetScoresCO(result, CurrentFilter, screen.NScores);
        if (VERBOSE && onlineScoreKeeper.GetLastWasError()) Debug.LogWarning("[END] Could not get the highscores for " + CurrentFilter);
        // currentHighscore is set only during EndGameAndWaitForCloseCO, so only then is a row
        // highlighted; avatars show for non-personal lists.
        screen.ShowHighscores(result.highscores, currentHighscore, CurrentFilter.Source != HighscoreSource.Personal);
    }

    /// <summary>
    /// At the end of a game: posts its score, shows the leaderboard it belongs to and waits for the player to close it.
    /// </summary>
    public IEnumerator EndGameAndWaitForCloseCO()
    {
        currentHighscore = RetrieveCurrentGameScore();
        // Switches the filter to this game's difficulty, speed, elder and version, keeping the
        // source tab the player had.
        CurrentFilter = currentHighscore.GetFilter(CurrentFilter.Source);

        // Posting finishes before the fetch so the new score can be in the list shown.
        yield return onlineScoreKeeper.PostScoreCO(currentHighscore);

        screen.OpenMenu();
        yield return ShowHighScoresCO();
        while (screen.IsOpen)
        {
            yield return null;
        }
        // Cleared so later views of the screen highlight no score.
        currentHighscore = null;
    }
}
