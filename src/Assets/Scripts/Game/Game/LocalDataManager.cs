/*
 * Keeps a process-wide instance that loads a slot's options, stats and profile stores, which are
 * held on Game.I, and keeps the last used slot in a small record read from an injected save store.
 * LoadSlot works on the calling thread: options and stats files that fail to load are rebuilt
 * empty, while a profile that fails to load makes the method return false. LoadSlotCO runs the
 * same sequence through the coroutine loaders and reports its outcome through a Ref. Both versions
 * end by resetting every store when the loaded profile has version 0, and then saving the injected
 * store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LocalSaveData 
{
	public int lastSlot;
    public bool playedOnce;
}

public class LocalDataManager
{
    /// <summary>
    /// Set by the constructor, so the most recently built manager is the one returned by I.
    /// </summary>
    static LocalDataManager _instance;
    public static LocalDataManager I => _instance;


    public LocalSaveData SaveData;

    private ISaveSystem saveSystem;

    public LocalDataManager(ISaveSystem saveSystem)
    {
        this.saveSystem = saveSystem;
        _instance = this;

        // The injected store must already be initialised and loaded here, or the record falls back
        // to a fresh LocalSaveData.
        SaveData = saveSystem.GetSerializedOrNew<LocalSaveData>("LocalSaveData");
    }

    public bool PreloadLastSlot()
    {
        return LoadSlot(SaveData.lastSlot, true);
    }

    /// <summary>
    /// The game store is pointed at the slot and cleared, but not loaded here. Options use no
    /// encryption and put cloud use under Game.SETTINGS_ON_CLOUD.
    /// </summary>
    public bool LoadSlot(int slot, bool preload = false)
    {
        bool errorsLoading = false;

        var saveSystemGame = Game.I.saveSystemGame;
        var saveSystemOptions = Game.I.saveSystemOptions;
        var saveSystemStats = Game.I.saveSystemStats;
        var saveSystemProfile = Game.I.saveSystemProfile;

        SaveData.lastSlot = slot;

        saveSystemGame.Initialise("game", slot, true, true);

        saveSystemOptions.Initialise("options", slot, false, Game.SETTINGS_ON_CLOUD);

        try
        {
            saveSystemOptions.Load();
        }
        catch(System.Exception e)
        {
            Debug.LogError(string.Format("Errors while loading Options at slot {0}",slot));
            Debug.LogError(e.ToString());
            // An options file that is unreadable or missing is replaced with an empty one, so
            // loading can go on.
            saveSystemOptions.ResetAndSave();

            // On this platform the fresh options get a minimum font size and a 1280x800
            // resolution, written both to OConfig and to the store before it is saved.
            if(PlatformManager.IsOnSteamDeck)
            {
                Debug.LogError("Forced steam deck options data");
                OConfig.Instance.ForceMinFontSize = true;
                OConfig.Instance.resWidth = 1280;
                OConfig.Instance.resHeight = 800;
                saveSystemOptions.SetString("options_minimum_font_size", "y");
                saveSystemOptions.SetString("options_resolution", "1280x800 60Hz");
                saveSystemOptions.Save();
            }
        }

        //Not relevant for Split
        saveSystemStats.Initialise("stats", slot, true, true);

        try
        {
            saveSystemStats.Load();
        }
        catch(System.Exception e)
        {
            Debug.LogError(string.Format("Errors while loading Stats at slot {0}",slot));
            Debug.LogError(e.ToString());
            saveSystemStats.ResetAndSave();
        }
        
        saveSystemProfile.Initialise("profile", slot, true, true);

        try
        {
            saveSystemProfile.Load();
        }
        catch(System.Exception e)
        {
            // Only a profile failure stops the load. The profile file is left as it is, not reset.
            errorsLoading = true;
            Debug.LogError(string.Format("Errors while loading Profile at slot {0}",slot));
            Debug.LogError(e.ToString());
        }

        if(errorsLoading)
        {
            return false;
        }

        Game.I.PlayerProfileData.RetrievePlayerData(true, preload);
        
        // A loaded profile version of 0 resets all four stores. The profile data is then fetched
        // again from the empty stores.
        if(Game.I.PlayerProfileData.saveData.profileVersion == 0) /// Older saves bug...
        { 
            Cat.Debug.LogError("Deleting old 2022 data");
            saveSystemStats.ResetAndSave();
            saveSystemOptions.ResetAndSave();
            saveSystemProfile.ResetAndSave();
            saveSystemGame.ResetAndSave();

            Game.I.PlayerProfileData.RetrievePlayerData(true, preload);
        }

        // Writes the injected store's current values.
        saveSystem.Save();


        return true;
    }


    public IEnumerator PreloadLastSlotCO(Ref<bool> result)
    {
        yield return LoadSlotCO(SaveData.lastSlot, result, true);
    }

    /// <summary>
    /// LoadCO logs its own task failures without throwing, so here they reach neither errorsLoading
    /// nor result.
    /// </summary>
    public IEnumerator LoadSlotCO(int slot, Ref<bool> result, bool preload = false)
    {
        bool errorsLoading = false;

        var saveSystemGame = Game.I.saveSystemGame;
        var saveSystemOptions = Game.I.saveSystemOptions;
        var saveSystemStats = Game.I.saveSystemStats;
        var saveSystemProfile = Game.I.saveSystemProfile;

        SaveData.lastSlot = slot;

        saveSystemGame.Initialise("game", slot, true, true);

        saveSystemOptions.Initialise("options", slot, false, Game.SETTINGS_ON_CLOUD);
        yield return saveSystemOptions.LoadCO();

        //Not relevant for Split
        saveSystemStats.Initialise("stats", slot, true, true);
        yield return saveSystemStats.LoadCO();
        
        saveSystemProfile.Initialise("profile", slot, true, true);

        yield return saveSystemProfile.LoadCO();

        if(errorsLoading)
        {
            result.Set(false);
            yield break;
        }

        Game.I.PlayerProfileData.RetrievePlayerData(true, preload);
        
        if(Game.I.PlayerProfileData.saveData.profileVersion == 0) /// Older saves bug...
        { 
            Cat.Debug.LogError("Deleting old 2022 data");
            saveSystemStats.ResetAndSave();
            saveSystemOptions.ResetAndSave();
            saveSystemProfile.ResetAndSave();
            saveSystemGame.ResetAndSave();

            Game.I.PlayerProfileData.RetrievePlayerData(true, preload);
        }

        saveSystem.Save();

        result.Set(true);
    }


    int slotToLoad = 0;

    public void SetSlotToLoad(int slot)
    {
        slotToLoad = slot;
    }

    /// <summary>
    /// The true/false result of LoadSlot is discarded here.
    /// </summary>
    public void LoadSelectedSlot()
    {
        LoadSlot(slotToLoad, false);
    }

    public int CustomSaveSlot;

    /// <summary>
    /// A slot counts as custom only when it is positive, so 0 and negative values both mean "not
    /// custom".
    /// </summary>
    public bool IsUsingCustomSaveSlot => CustomSaveSlot > 0;

    public void SetCustomSaveSlot(int customSlot)
    {
        CustomSaveSlot = customSlot;
    }

    /// <summary>
    /// Re-initialises the game store for the custom slot, which empties its values without loading
    /// that slot's file.
    /// </summary>
    public void CheckLoadSpecialSaveSlot(int customSlot)
    {
        var slot = customSlot;
        CustomSaveSlot = customSlot;
        Game.I.saveSystemGame.Initialise("game", slot, true, true);
    }
}
