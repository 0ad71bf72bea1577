/*
 * Highscore panel that offers filter controls (dropdowns and tab groups for difficulty, source,
 * elder, speed and version) and shows rows of scores. Every control writes its choice into
 * Game.I.highScoreHandler through a setter and then asks it to ShowHighScores; the panel keeps no
 * filter state of its own. Initialise must run first: it collects the row instances, registers
 * each dropdown in allDropdowns and wires the tab groups. ShowHighscores takes the results,
 * redrawing the dropdowns from the handler's current filter and filling rows in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class HighscoresScreen : MessagePanel
{
    /// <summary>
    /// Row widgets found among the children at Initialise; their count caps how many scores can be
    /// shown and is exposed as NScores.
    /// </summary>
    HighscoreInstance[] instances;

    public TabButtonsGroup difficultyTabsGroup;
    public TabButtonsGroup sourceTabsGroup;
    public TabButtonsGroup eldersTabsGroup;

    List<HighscoreFilterButton> buttonsDifficulty;
    List<HighscoreSourceButton> buttonsSource;
    List<HighscoreSourceButton> buttonsElders;

    public DropdownOptionUI dropdownDifficulty;
    public DropdownOptionUI dropdownSpeed;
    public DropdownOptionUI dropdownSource;
    public DropdownOptionUI dropdownElder;
    public DropdownOptionUI dropdownVersion;
    
    #region Initialisation
    public static bool VERBOSE_END_FLOW
    {
        get { return HighscoreHandler.VERBOSE; }
    }

    /// <summary>
    /// Configures one dropdown through a ParamOptionsStringHolder on the same object: readFunc
    /// supplies the current value from the handler's filter, and onApply receives the chosen string
    /// from values and routes it to a Handle method. The dropdown is only queued in allDropdowns
    /// here; its own Initialise runs later.
    /// </summary>
    void InitDropdown(DropdownOptionUI ui, string locKey, string tpKey, Func<string> readFunc, Action<string> onApply, string[] values, string[] locValues = null, string[] locValuesKeys = null, bool applyManually = false, bool localSetting = false)
    {
        ui.autoTooltipKey = tpKey;

        var hold = ui.GetOrAddComponent<ParamOptionsStringHolder>();

        hold.loc_key = locKey;
        hold.readFunc = readFunc;
        hold.onApply = onApply;
        hold.values = values;
        hold.locValues = locValues;
        hold.locValuesKeys = locValuesKeys;
        hold.applyManually = applyManually;
        hold.localSetting = localSetting;
        // Seeds the holder with the filter's current value so the dropdown opens on the active
        // selection.
        hold.currentValue = readFunc.Invoke();
        allDropdowns.Add(ui);
    }

    List<DropdownOptionUI> allDropdowns = new List<DropdownOptionUI>();

    public override void Initialise()
    {
        base.Initialise();
        //Highscore rows
        instances = gameObject.GetComponentsInChildren<HighscoreInstance>();
        instances.ForEach(x => x.Initialise());

        var difficulties = new[] { DifficultyChoice.RELAX, DifficultyChoice.EASY, DifficultyChoice.NORMAL, DifficultyChoice.HARD, DifficultyChoice.HARDER, DifficultyChoice.VERYHARD };
        var speeds = new[] { GameSpeedChoice.FASTEST, GameSpeedChoice.FAST, GameSpeedChoice.NORMAL, GameSpeedChoice.SLOW, GameSpeedChoice.SLOWEST };
        string[] locKeys;
        string[] keys;

        //DIFFICULTY
        locKeys = difficulties.Select(x => x.ToString()).ToArray();
        keys = difficulties.Select(x => "difficulty_" + x.ToString().ToLower()).ToArray();
        // Values are enum names such as HARD, parsed back with Enum.Parse, while labels come from
        // keys like difficulty_hard.
        InitDropdown(dropdownDifficulty, "highscore_difficulty", "", () => Game.I.highScoreHandler.CurrentFilter.DifficultyTag, s => HandleDifficultySelection(Enum.Parse<DifficultyChoice>(s)), locKeys, null, keys);

        //VERSION
        var versions = VersionChecker.AvailableHighscoreVersions;

        locKeys = versions.Select(x => x.ToString()).ToArray();
        // Version 10000, the value LeaderboardVersion gives for version -1, is labelled EXP;
        // others show as v 1.x, so 200 becomes v 1.2.
        string[] locs = versions.Select(x => x == 10000 ? "EXP" : $"v 1.{x / 100}").ToArray();
        InitDropdown(dropdownVersion, "highscore_version", "", () => Game.I.highScoreHandler.CurrentFilter.LeaderboardVersion.ToString(), s => HandleVersionSelection(int.Parse(s)), locKeys, locs, null);


        //ELDER
        var elderDefs = Game.I.elderDefinitionHandler.GetAllElderDefinitions();
        locKeys = elderDefs.Select(x => x.ID.ToString()).ToArray();
        keys = elderDefs.Select(x => x.LocKey).ToArray();
        InitDropdown(dropdownElder, "highscore_elder", "", () =>
        {
            var h = Game.I.highScoreHandler.CurrentFilter;
            return h.ElderDefID.ToString();
        }, s => HandleElderDefSelection(int.Parse(s)), locKeys, null, keys);

        //SOURCE
        locKeys = new[] { HighscoreSource.Personal.ToString(), HighscoreSource.Friends.ToString(), HighscoreSource.Global.ToString() };
        keys = locKeys.Select(x => "highscore_filter_" + x).ToArray();
        InitDropdown(dropdownSource, "highscore_source", "", () =>
        {
            var h = Game.I.highScoreHandler.CurrentFilter;
            return h.Source.ToString();
        }, s => HandleSourceSelection(Enum.Parse<HighscoreSource>(s)), locKeys, null, keys);

        //SPEED
        locKeys = speeds.Select(x => x.ToString()).ToArray();
        keys = speeds.Select(x => x.ToString()).ToArray();
        InitDropdown(dropdownSpeed, "highscore_speed", "", () =>
        {
            var h = Game.I.highScoreHandler.CurrentFilter;
            return h.Speed.ToString();
        }, s => HandleSpeedSelection(Enum.Parse<GameSpeedChoice>(s)), locKeys, null, keys);


        // Runs only after every holder above is filled, so each dropdown initialises with its full
        // settings.
        for (int i = 0; i < allDropdowns.Count; i++)
        {
            var o = allDropdowns[i];
            o.Initialise();
        }


        // Tab groups reach the same handler setters as the dropdowns, through the TabButton
        // overloads.
        difficultyTabsGroup.onTabSelection += HandleDifficultySelection;
        difficultyTabsGroup.Initialise(null);

        sourceTabsGroup.onTabSelection += HandleSourceSelection;
        sourceTabsGroup.Initialise(null);

      
        eldersTabsGroup.onTabSelection += HandleElderDefSelection;
        eldersTabsGroup.Initialise(null);
        // The elder tab group is wired and its buttons filled below, but the group itself is
        // deactivated.
        eldersTabsGroup.SetActive(false);

        //Initialise elder tabs
        List<ElderDefinition> elderDefs1 = Game.I.elderDefinitionHandler.GetAllElderDefinitions();
        // Binds one tab button per elder definition in list order; buttons past the number of
        // elders are hidden by the next loop.
        for (int i = 0; i < elderDefs1.Count; i++)
        {
            ElderDefinition elderDef = elderDefs1[i];
            eldersTabsGroup.buttons[i].tabGroupIndex = i;
            eldersTabsGroup.buttons[i].GetComponent<HighscoreElderButton>().SetElder(elderDef);
            eldersTabsGroup.buttons[i].gameObject.SetActive(true);
        }
        for (int i = elderDefs1.Count; i < eldersTabsGroup.buttons.Count; i++)
        {
            eldersTabsGroup.buttons[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each Handle overload updates one part of the handler's filter and immediately calls
    /// ShowHighScores, so every selection reloads the list.
    /// </summary>
    void HandleDifficultySelection(TabButton tabButton)
    {
        DifficultyChoice filter = tabButton.GetComponent<HighscoreFilterButton>().filterTag;
        Game.I.highScoreHandler.SetHighScoreDifficulty(HighScore.DifficultyToLeaderboardTag(filter));
        Game.I.highScoreHandler.ShowHighScores();
    }

    void HandleDifficultySelection(DifficultyChoice value)
    {
        Game.I.highScoreHandler.SetHighScoreDifficulty(HighScore.DifficultyToLeaderboardTag(value));
        Game.I.highScoreHandler.ShowHighScores();
    }

    void HandleSourceSelection(TabButton tabButton)
    {
        HighscoreSource source = tabButton.GetComponent<HighscoreSourceButton>().source;
        Game.I.highScoreHandler.SetHighScoreSource(source);
        Game.I.highScoreHandler.ShowHighScores();
    }

    void HandleSourceSelection(HighscoreSource value)
    {
        Game.I.highScoreHandler.SetHighScoreSource(value);
        Game.I.highScoreHandler.ShowHighScores();
    }

    void HandleElderDefSelection(TabButton tabButton)
    {
        ElderDefinition elderDef = tabButton.GetComponent<HighscoreElderButton>().elderDef;
        Game.I.highScoreHandler.SetHighScoreElder(elderDef.ID);
        Game.I.highScoreHandler.ShowHighScores();
    }

    void HandleElderDefSelection(int elderDefID)
    {
        Game.I.highScoreHandler.SetHighScoreElder(elderDefID);
        Game.I.highScoreHandler.ShowHighScores();
    }

    void HandleVersionSelection(int version)
    {
        Game.I.highScoreHandler.SetHighScoreVersion(version);
        Game.I.highScoreHandler.ShowHighScores();
    }

    void HandleSpeedSelection(GameSpeedChoice speedChoice)
    {
        Game.I.highScoreHandler.SetHighScoreSpeed(speedChoice);
        Game.I.highScoreHandler.ShowHighScores();
    }

    #endregion
    #region Auxiliars/Getters
    public int NScores
    {
        get { return instances.Length; }
    }
    #endregion

    #region Opening & Closing
    public override void CloseMessage(bool forceClear)
    {
        if (VERBOSE_END_FLOW)
        {
            Cat.Debug.Log("[End] CLOSE HIGHSCORES SCREEN");
        }

        base.CloseMessage(forceClear);
        // Closing the panel while the game is still in its intro phase also switches the lounge
        // music off.
        if (Game.I.gamePhase == Game.GamePhase.INTRO) Game.I.musicController.SetLounge(false);
    }
    #endregion

    #region Leaderboard Manipulation

    #endregion



    /// <summary>
    /// Dropdowns are redrawn first, even when highscores is null, so they always reflect the
    /// handler's current filter.
    /// </summary>
    public void ShowHighscores(List<HighScore> highscores, HighScore currentHighscore, bool showAvatarIcons)
    {
        foreach (var o in allDropdowns)
        {
            o.UpdateDraw();
        }
        if (highscores == null) return;

        bool hasAnyCurrentScore = currentHighscore != null;
        bool sameAsCurrentHighScore = false;

        for (int i = 0; i < highscores.Count; i++)
        {
            HighScore hs = highscores[i];
            // A row is highlighted when its timestamp matches the current score's, which is how
            // the player's own entry is recognised.
            bool until= hasAnyCurrentScore && hs != null && hs.timestamp == currentHighscore.timestamp;
            if (until)
            {
                sameAsCurrentHighScore = true;
            }

            bool showAvatars = showAvatarIcons;
            instances[i].SetHighscore(hs, i, until, showAvatars);

            // If the player's score exists but no row up to the last one matched it, the last row
            // is overwritten with it and its rank shown as '...'. Example: with 10 rows and the
            // player ranked 25th, rows 0 to 8 show the top nine and row 9 shows the player. This
            // happens only when the list reaches the last row.
            if (hasAnyCurrentScore && i == instances.Length -1 && !sameAsCurrentHighScore)
            {
                instances[i].SetHighscore(currentHighscore, i, true, showAvatars);
                instances[i].orderText.Text = "...";
            }
        }

    }

    /// <summary>
    /// Empties every row without touching the dropdowns.
    /// </summary>
    public void ClearHighscores()
    {
        for (int i = 0; i < instances.Length; i++)
        {
            instances[i].Clear();
        }
    }

}
