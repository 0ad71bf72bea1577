/*
 * Holds profile-wide progress that outlives single games. This covers a per-definition seen state,
 * a serialized PlayerProfileSaveData, instruction progress and extra elder definition data, all
 * written through the ISaveSystem passed to Initialise. Initialise must run first, and it also
 * publishes the instance through I. Instruction data exists only after InitialiseInstructionsData,
 * InitNewProfile or a clear. Reading goes through RetrievePlayerData, and writing goes through
 * _SaveState followed by a blocking or coroutine save. The class also derives the unlock
 * progression target from the mechanic definitions' AutoSort order and unlock state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Cat;
using Debug = UnityEngine.Debug;

public class PlayerProfileData
{
    static PlayerProfileData _instance;

    public static bool initialised;
    ISaveSystem saveSystem;
    /// <summary>
    /// Holds only definitions that have some recorded state; a missing entry makes every Is query
    /// return false.
    /// </summary>
    private Dictionary<GameElementDefinition, GED_State> gedStateDict;

    public PlayerProfileSaveData saveData;
    private InstructionsData instructionsData;
    public SavedDict<int, ElderDefinition.SaveData> additionalElderDefData;

    /// <summary>
    /// Key for the flag that HasGameToLoad reads.
    /// </summary>
    const string has_available_data = "has_available_data";
    public static PlayerProfileData I => _instance;
    public void Initialise(ISaveSystem saveSystem)
    {
        _instance = this;
        initialised = true;
        this.saveSystem = saveSystem;

        gedStateDict = new Dictionary<GameElementDefinition, GED_State>();

        saveData = new PlayerProfileSaveData();
        additionalElderDefData = new SavedDict<int, ElderDefinition.SaveData>("eld_add", saveInBitMask: false);
    }

    public void InitialiseInstructionsData()
    {
        instructionsData = new InstructionsData(Game.I.instructionsHandler.NInstructions);
    }
    /// <summary>
    /// Clears the per-game flag on every entry while keeping each long-term seen state.
    /// </summary>
    public void InitNewGame()
    {
        foreach (var def in gedStateDict.Keys)
            gedStateDict[def].seenThisGame = false;
    }

    /// <summary>
    /// Replaces the in-memory profile with fresh objects and resets the instruction handler;
    /// nothing is written until the next save.
    /// </summary>
    public void InitNewProfile()
    {
        gedStateDict = new Dictionary<GameElementDefinition, GED_State>();

        saveData = new PlayerProfileSaveData();
        additionalElderDefData = new SavedDict<int, ElderDefinition.SaveData>("eld_add", saveInBitMask: false);
        instructionsData = new InstructionsData(Game.I.instructionsHandler.NInstructions);
        Game.I.instructionsHandler.ResetInstructionsData();

    }

    /// <summary>
    /// Definition state is skipped only when loadGameDefState is false, or when
    /// skipIfAsyncOnPreload is true and Game.LOAD_ASYNCH_AWAKE is set.
    /// </summary>
    public void RetrievePlayerData(bool loadGameDefState = true, bool skipIfAsyncOnPreload = false)
    {
        if (loadGameDefState)
        {
            if (!skipIfAsyncOnPreload || !Game.LOAD_ASYNCH_AWAKE)
                LoadGameDefinitionsState();
        }

        saveData = saveSystem.GetSerializedOrNew<PlayerProfileSaveData>("PlayerProfile_saveData");
        LoadInstructionsData();

        // Loaded entries are then pushed into the elder definition handler.
        additionalElderDefData.Load();
        additionalElderDefData.GetValues(Game.I.elderDefinitionHandler.additionalElderDefData);

    }

    public void LoadInstructionsData()
    {
        // Returns with a warning when instruction data has not been created yet.
        if (instructionsData == null)
        {
            Debug.LogWarning("Could not load instruction data yet as it is null");
            return;
        }

        instructionsData.Load();
        instructionsData.GetValues(Game.I.instructionsHandler);
    }

    public void LoadGameDefinitionsState()
    {
        // Clears first, so definitions without a stored "geds_" key end up with no entry rather
        // than a stale one.
        gedStateDict.Clear();

        foreach (var def in DefinitionsHelper.GetEveryGameDefinition())
        {
            string key = "geds_" + def.UNIQUE_ENTITY_ID;
            if (saveSystem.HasKey(key))
            {
                gedStateDict[def] = new GED_State()
                {
                    seenState = (GEDSeenState)saveSystem.GetInt(key, 0),
                    seenThisGame = saveSystem.GetBool("gedt_" + def.UNIQUE_ENTITY_ID, false)
                };
            }
        }
    }

    public IEnumerator SaveStateCO()
    {
        _SaveState();
        // Makes the same writes as SaveState; only the final save runs as a coroutine.
        yield return saveSystem.SaveCO();
    }

    public void SaveState()
    {
        _SaveState();
        saveSystem.Save();
    }

    private void _SaveState()
    {
        // Elder data is pulled from the handler before writing, the reverse of the step in
        // RetrievePlayerData.
        additionalElderDefData.SetValues(Game.I.elderDefinitionHandler.additionalElderDefData);
        additionalElderDefData.Save();

        if (!InstructionsHandler.SKIP_INSTRUCTIONS_LOAD)
        {
            instructionsData.SetValues(Game.I.instructionsHandler);
            instructionsData.Save();
        }

        // Each entry writes two keys: "geds_" with the seen state as an int and "gedt_" with the
        // per-game flag. These match the keys read in LoadGameDefinitionsState.
        foreach (var elem in gedStateDict)
        {
            saveSystem.SetInt("geds_" + elem.Key.UNIQUE_ENTITY_ID,
                (int)gedStateDict[elem.Key].seenState);

            saveSystem.SetBool("gedt_" + elem.Key.UNIQUE_ENTITY_ID,
                gedStateDict[elem.Key].seenThisGame);
        }

        saveSystem.SetSerialized("PlayerProfile_saveData", saveData);

    }

    public void ClearProfile()
    {
        if (DConfig.I.savedStateVerbose)
            Debug.Log("[Save] Clearing profile " + HasProfileData());

        // Storage is reset before fresh in-memory state is built and then written by SaveState.
        Game.I.saveSystemStats.ResetAndSave();

        saveSystem.ResetAndSave();
        gedStateDict.Clear();
        instructionsData = new InstructionsData(Game.I.instructionsHandler.NInstructions);
        instructionsData.GetValues(Game.I.instructionsHandler);
        Game.I.PlayerProfileData.saveData = new PlayerProfileSaveData();

        SaveState();

        // Runs after SaveState, so the played flag and version are set in memory and stored by the
        // next save.
        SetFirstGamePassed();

    }

    /// <summary>
    /// Resets only instruction progress and the tutorial fields of the profile, then saves.
    /// </summary>
    public void ClearTutorial()
    {
        if (DConfig.I.savedStateVerbose)
            Debug.Log("[Save] Clearing tutorial");

        instructionsData = new InstructionsData(Game.I.instructionsHandler.NInstructions);
        instructionsData.GetValues(Game.I.instructionsHandler);

        Game.I.PlayerProfileData.saveData.tutorialsCompleted.Clear();
        Game.I.PlayerProfileData.saveData.tutorialSkipped = false;
        SaveState();
    }

    public void SetFirstGamePassed()
    {
        saveData.playedOnceThisProfile = true;
        saveData.profileVersion = PlayerProfileSaveData.CURRENT_PROFILE_VERSION;
    }

    public bool IsFirstGame => !saveData.playedOnceThisProfile;

    /// <summary>
    /// An index past the end of the list counts as locked.
    /// </summary>
    public bool IsTierUnlocked(int index)
    {
        if (index >= saveData.tiersUnlocked.Count)
            return false;
        return saveData.tiersUnlocked[index];
    }

    public void SetTierUnlocked(int index, bool choice)
    {
        // Pads the list with false up to the index. For example, with two entries and index 4,
        // entries 2, 3 and 4 are added before entry 4 is set.
        while (index >= saveData.tiersUnlocked.Count)
            saveData.tiersUnlocked.Add(false);

        saveData.tiersUnlocked[index] = choice;
    }

    public void SetHasGameToLoad(bool b, bool skipSaveProfile = false)
    {
        saveSystem.SetBool(has_available_data, b);
        if(!skipSaveProfile)
            saveSystem.Save();
    }

    public IEnumerator SetHasGameToLoadCO(bool b, bool skipSaveProfile = false)
    {
        saveSystem.SetBool(has_available_data, b);
        if(!skipSaveProfile)
            yield return saveSystem.SaveCO();
    }

    /// <summary>
    /// A non-negative slot is switched to and loaded before the flag is read; -1 reads the current
    /// slot.
    /// </summary>
    public bool HasGameToLoad(int slot = -1)
    {
        if (slot >= 0)
            saveSystem.ForceSlotAndLoad(slot);
        return saveSystem.GetBool(has_available_data);
    }

    /// <summary>
    /// Unlike HasGameToLoad, switching slot here does not load it; only the file's existence is
    /// checked.
    /// </summary>
    public bool HasProfileData(int slot = -1)
    {
        if (slot >= 0)
            saveSystem.ForceSlotNoLoad(slot);
        bool exists = saveSystem.ExistsFile();
        return exists;
    }

    public void ForceSlotAndLoad(int slot)
    {
        saveSystem.ForceSlotAndLoad(slot);
    }

    public void SetProfilePlayTime(float t)
    {
        if (PlayTimeHandler.VERBOSE)
            Debug.LogError("Set Profile play time: " + t);
        saveData.profilePlayTime = t;
    }

    public float CurrentProfilePlayTime => saveData.profilePlayTime;

    /// <summary>
    /// Negative values are clamped to 0.
    /// </summary>
    public void ForceProgressionCounter(int v, bool save = false)
    {
        if (v < 0)
            v = 0;
        saveData.unlockProgressionCounter = v;

        if (save)
            SaveState();
    }

    public int CurrentProgressionCounter => saveData.unlockProgressionCounter;

    /// <summary>
    /// Counts mechanics that can be unlocked, are not unlocked from the start and have been
    /// encountered.
    /// </summary>
    public int ProgressionUnlockCounter => DefinitionsHelper.GetAllDefinitions<MechanicDefinition>(GameDefinitionType.MechanicDefinition)
                    .Count(x => x.CanBeUnlocked &&
                                (!x.IsUnlockedFromTheStart() && x.IsEncountered()));

    public int MinLockedAutoSortValue
    {
        get
        {
            int maxUnlocked = MaxUnlockedAutoSortValue;
            // Smallest AutoSort among unlockable mechanics not yet encountered and above the
            // highest encountered one. Entries that do not qualify count as int.MaxValue, which is
            // also the result when none qualify.
            return DefinitionsHelper.GetAllDefinitions<MechanicDefinition>(GameDefinitionType.MechanicDefinition)
                .Min(x => x.CanBeUnlocked &&
                            (!x.IsUnlockedFromTheStart() &&
                             x.IsUniqueVersionAvailable() &&
                             !x.IsEncountered() &&
                             x.AutoSort > maxUnlocked)
                            ? x.AutoSort : int.MaxValue);
        }
    }

    /// <summary>
    /// Largest AutoSort among encountered unlockable mechanics, excluding those with
    /// IsSpecialUnlockedInOtherWays; entries that do not qualify count as 0.
    /// </summary>
    public int MaxUnlockedAutoSortValue =>
        DefinitionsHelper.GetAllDefinitions<MechanicDefinition>(GameDefinitionType.MechanicDefinition)
            .Max(x => !x.IsSpecialUnlockedInOtherWays &&
                        x.CanBeUnlocked &&
                        (!x.IsUnlockedFromTheStart() &&
                         (x.IsUniqueVersionAvailable()) &&
                         (x.IsEncountered())) ? x.AutoSort : 0);

    public int ProgressionTargetPerNextUnlock
    {
        get
        {
            int nUnlocked = 0;
            var definitions = DefinitionsHelper.GetAllDefinitions<MechanicDefinition>(GameDefinitionType.MechanicDefinition, false, true);

            // The walk below relies on this order, which places equal AutoSort values next to each
            // other.
            definitions.SortBy(x => x.AutoSort);
            for (int i = 0; i < definitions.Count; i++)
            {
                var d = definitions[i];
                if (d.CheckCanBeUnlocked_ShowInDemo() && d.IsUniqueVersionAvailable())
                {
                    bool giveOnlyExtraPoint = false;

                    // A mechanic that shares its AutoSort with the previous list entry adds no
                    // step, so each AutoSort group counts once.
                    if (i > 0 && definitions[i - 1].AutoSort == d.AutoSort)
                        giveOnlyExtraPoint = true;

                    if (!giveOnlyExtraPoint)
                        nUnlocked++;

                    // The first locked qualifying mechanic is counted before the loop stops, hence
                    // the - 1 below. For example, AutoSort 1, 2, 2, 3 with only the last one
                    // locked counts 3 and asks for the target for n = 2.
                    if (!d.IsUnlocked())
                        break;
                }
            }

            return ProgressionTargetPerUnlockForN(nUnlocked - 1);
        }
    }

    public int ProgressionTargetPerUnlockForN(int n)
    {
        // Any n below 1 is treated as 1.
        n = Mathf.Max(1, n);
        int targetMin = GConfig.I.unlockProgressionAtCounter;
        int result;
        if (GConfig.I.unlockPointsTiedToEvents)
        {
            int n_events = 60;
            int target_max = 80;
            int target_max_after = 60;
            float alpha = 0.7f;
            // Lerp clamps its fraction to 0..1, and the result is capped at 60. For example, with
            // unlockProgressionAtCounter 20 and n 10, the fraction is 7/60, giving 27.
            return (int)Mathf.Min(Mathf.Lerp(targetMin, target_max, (((float)n * 1) * alpha) / n_events), target_max_after);
        }
        else
        {
            // Grows with n squared, then rounds to the nearest 10, and above 1000 to the nearest
            // 100. For example, base 20 and n 25 gives 1270, which becomes 1300.
            result = (int)(targetMin + ((targetMin * n * n)) / 10.0f);
            result = (int)(Mathf.Round(result / 10f) * 10f);
            if (result > 1000)
            {
                result = (int)(Mathf.Round(result / 100f) * 100f);
            }
        }
        return result;
    }

    public float ProgressionPercent
    {
        get
        {
            // Reaches 1 when the counter equals the target for the next unlock.
            return CurrentProgressionCounter / (float)ProgressionTargetPerNextUnlock;
        }
    }

    public void AdvanceSeenStateTo(GameElementDefinition def, GEDSeenState seenState)
    {
        if (!gedStateDict.ContainsKey(def))
            gedStateDict[def] = new GED_State();

        // The state only moves toward lower enum values; a request equal to or above the current
        // value is ignored, and so is the eventopedia update.
        if (gedStateDict[def].seenState <= seenState)
            return;

        gedStateDict[def].seenState = seenState;

        if (GameElementDefinition.VERBOSE_ENCOUNTERED)
            Debug.Log($"[ENC] {def.name} - {seenState}");

        // Skipped when Game.I is null; the dictionary change still stands.
        if (Game.I != null)
            Game.I.eventopedia.UpdateSeenState(def);
    }

    public void SetSeenStateLocked(GameElementDefinition def)
    {
        if (!gedStateDict.ContainsKey(def))
            return;

        // Removing the entry also drops its per-game flag.
        gedStateDict.Remove(def);

        if (GameElementDefinition.VERBOSE_ENCOUNTERED)
            Debug.Log($"[ENC] LOCKED: {def.name} - {true}");
    }

    bool IsSeenState(GameElementDefinition def, GEDSeenState state)
    {
        // A state counts as reached when the stored value is at or below the queried one, so each
        // query also accepts every lower-valued state.
        return gedStateDict.TryGetValue(def, out GED_State value) && value.seenState <= state;
    }

    public bool IsExamined(GameElementDefinition def)
    {
        return IsSeenState(def, GEDSeenState.Examined);
    }

    public bool IsEncountered(GameElementDefinition def)
    {
        // The encountered and unlocked checks also require MatchesExpansions; the examined and
        // unlocked-at-end checks do not.
        if (!def.MatchesExpansions)
            return false;
        return IsSeenState(def, GEDSeenState.Encountered);
    }

    public bool IsUnlocked(GameElementDefinition def)
    {
        if (!def.MatchesExpansions)
            return false;

        return IsSeenState(def, GEDSeenState.Unlocked);
    }

    public bool IsUnlockedAtEnd(GameElementDefinition def)
    {
        return IsSeenState(def, GEDSeenState.UnlockedAtEnd);
    }

    public bool IsSeenThisGame(GameElementDefinition def)
     => gedStateDict.ContainsKey(def) && gedStateDict[def].seenThisGame;

    public void SetSeenThisGame(GameElementDefinition def, bool seenThisGame)
    {
        // Creates an entry when one is missing, so setting this flag alone makes the definition
        // present in the saved state.
        if (!gedStateDict.ContainsKey(def))
            gedStateDict[def] = new GED_State();

        gedStateDict[def].seenThisGame = seenThisGame;
        if (GameElementDefinition.VERBOSE_ENCOUNTERED)
            Debug.Log($"SEEN THIS GAME: {def.DefType} {def.name} - {seenThisGame}");
    }
}
