using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The save game data.
/// This class contains all the saved variables that will be
/// written to disk once the player saves the game.
/// </summary>
public class SaveGameData : AbstractSaveData
{
    private RandomData randomData;

    private PlayerGameDetailsData playerGameDetailsData;

    private GameControllerData gameControllerData;

    public InGameDefinitionsData GameDefsData;

    private ScalesHandlerData scalesHandlerData;
    private MapControllerData mapControllerData;
    private EventControllerData eventControllerData;
    private BuildingHandlerData buildingHandlerData;
    private ResourcesHandlerData resourcesHandlerData;
    private ResearchHandlerData _researchHandlerData;
    private CreaturesHandlerData creaturesHandlerData;

    private ElderDefinitionHandlerData elderDefinitionHandlerData;
    public bool CurrentlyLoading;
    public static int loadedSaveVersion;

    public void Initialise(Game gameController)
    {
        randomData = new RandomData();
        playerGameDetailsData = new PlayerGameDetailsData();
        gameControllerData = new GameControllerData();
        GameDefsData = new InGameDefinitionsData();
        mapControllerData = new MapControllerData(Grid.SKIP_GRID_GENERATION_AT_AWAKE ? 0 : gameController.mapController.GetAllInnerTerrains().Count);
        scalesHandlerData = new ScalesHandlerData(gameController.scalesHandler.AllBalances.Count);
        eventControllerData = new EventControllerData();
        buildingHandlerData = new BuildingHandlerData();
        resourcesHandlerData = new ResourcesHandlerData();
        _researchHandlerData = new ResearchHandlerData();
        creaturesHandlerData = new CreaturesHandlerData();

        elderDefinitionHandlerData = new ElderDefinitionHandlerData();
    }

    /// <summary>
    /// Test the randomization.
    /// </summary>
    public IEnumerator Test(Game gameController)
    {
        Save(gameController);
        SS.Save();

        Debug.Log("BEFORE LOAD:");
        int rnd1 = gameController.cRandom.Int(10);
        Debug.Log($"Random value: {rnd1}");
        int rnd2 = gameController.cRandom.Int(10);
        Debug.Log($"Random value: {rnd2}");
        int rnd3 = gameController.cRandom.Int(10);
        Debug.Log($"Random value: {rnd3}");
        Debug.Log($"Random call count: {gameController.cRandom.CallCount}");

        yield return gameController.ClearGame(false);
        SS.Load();

        yield return Load(gameController, default(Ref<bool>));

        Debug.Log("AFTER LOAD:");
        int rnd1_bis = gameController.cRandom.Int(10);
        Debug.Log($"Random value: {rnd1_bis}");
        int rnd2_bis = gameController.cRandom.Int(10);
        Debug.Log($"Random value: {rnd2_bis}");
        int rnd3_bis = gameController.cRandom.Int(10);
        Debug.Log($"Random value: {rnd3_bis}");
        Debug.Log($"Random call count: {gameController.cRandom.CallCount}");

        if (rnd1_bis != rnd1 || rnd2_bis != rnd2 || rnd3_bis != rnd3)
        {
            Debug.LogError("ERROR WITH RANDOMIZATION AFTER LOADING!");
        }
    }

    /// <summary>
    /// Saves all data relative to the gameController
    /// into the save/load data classes, before serializing it into the SS.
    /// Saving and loading to the disk is done by the game controller.
    /// </summary>
    public void Save(Game gameController, bool skipSaveProfile=false, bool skipPreSave=false)
    {
        if (!skipPreSave)
        {
            PreSave();
        }

        // Preformat / organize data to save:
        playerGameDetailsData.Connect(gameController.playerGameDetails);

        // Set values of the save/load data:
        randomData.SetValues(gameController.cRandom);
        playerGameDetailsData.SetValues(gameController.playerGameDetails);
        gameControllerData.SetValues(gameController);
        scalesHandlerData.SetValues(gameController.scalesHandler);
        eventControllerData.SetValues(gameController.eventController);
        mapControllerData.SetValues(gameController.mapController);
        buildingHandlerData.SetValues(gameController.buildingsHandler);
        resourcesHandlerData.SetValues(gameController.resourcesHandler);
        _researchHandlerData.SetValues(gameController.researchHandler);
        creaturesHandlerData.SetValues(gameController.creaturesHandler);
        elderDefinitionHandlerData.SetValues(gameController.elderDefinitionHandler);

        // Serialize above data
        randomData.Save();
        playerGameDetailsData.Save();
        gameControllerData.Save();
        GameDefsData.Save();
        scalesHandlerData.Save();
        eventControllerData.Save();
        mapControllerData.Save();
        buildingHandlerData.Save();
        resourcesHandlerData.Save();
        _researchHandlerData.Save();
        creaturesHandlerData.Save();
        elderDefinitionHandlerData.Save();

        // Save the game to set profile data
        gameController.PlayerProfileData.SetProfilePlayTime(Game.I.playTimeHandler.ProfilePlayTime);
        gameController.PlayerProfileData.SetHasGameToLoad(true, skipSaveProfile);

        Print("SAVED game " + gameController.saveSystemGame.ActualSaveKey);
    }

    /// <summary>
    /// Prints a debug log with a message along with all save data.
    /// </summary>
    public void Print(string prefix)
    {
        string message = "";
        message += prefix+ " SUCCESSFUL:";
        message += $"\n{gameControllerData}";
        message += $"\n\n{randomData}";
        message += $"\n\n{eventControllerData}";
        if (DConfig.I.savedStateVerbose) { Debug.Log(message); }
    }

    public void TestPrintSavegame()
    {
        (SS as JSONSaveSystem).TestReadJSON();
    }

    /// <summary>
    /// Same as Load but only restores the player game details.
    /// </summary>
    public IEnumerator LoadPlayerGameDetailsOnly(Game gameController)
    {
        CurrentlyLoading = true;
        playerGameDetailsData.Connect(gameController.playerGameDetails);
        playerGameDetailsData.Load();
        playerGameDetailsData.GetValues(gameController.playerGameDetails);
        CurrentlyLoading = false;
        yield break;
    }

    /// <summary>
    /// Loads save game data into all objects, to be called in
    /// a GameControllers (re)initialization.
    /// Connects data to the GameController objects being initialized.
    /// </summary>
    public IEnumerator Load(Game gameController, Ref<bool> loadCompleted = default)
    {
        CurrentlyLoading = true;

        // Connect save game data to instantiated objects:
        mapControllerData.Connect(gameController.mapController);
        playerGameDetailsData.Connect(gameController.playerGameDetails);
        eventControllerData.Connect(gameController.eventController);

        // Load the game data before anything is initializing_data:
        randomData.Load();

        gameControllerData.Load();
        GameDefsData.Load();
        playerGameDetailsData.Load();
        scalesHandlerData.Load();
        eventControllerData.Load();
        yield return mapControllerData.Load();
        buildingHandlerData.Load();
        resourcesHandlerData.Load();
        _researchHandlerData.Load();
        creaturesHandlerData.Load();
        elderDefinitionHandlerData.Load();

        if (GConfig.I.deleteSaveWhenLoading)
        {
            gameController.PlayerProfileData.SetHasGameToLoad(false, false);
        }

        // Instantiate game objects with the save game data:
        randomData.GetValues(gameController.cRandom);
        playerGameDetailsData.GetValues(gameController.playerGameDetails);
        loadedSaveVersion = gameController.playerGameDetails.saveData.saveVersion;
        Debug.LogError($"Loaded save version: {loadedSaveVersion}");
        elderDefinitionHandlerData.GetValues(gameController.elderDefinitionHandler);
        gameControllerData.GetValues(gameController);
        scalesHandlerData.GetValues(gameController.scalesHandler);
        yield return eventControllerData.GetValues(gameController.eventController);
            
        yield return mapControllerData.GetValues(gameController.mapController);  // Wait for all terrains to load completely
        yield return buildingHandlerData.GetValues(gameController.buildingsHandler);
        resourcesHandlerData.GetValues(gameController.resourcesHandler);
        _researchHandlerData.GetValues(gameController.researchHandler);

        yield return creaturesHandlerData.GetValues(gameController.creaturesHandler, gameController.mapController, gameController.buildingsHandler);

        // Set the statistics again
        gameController.statisticsHandler.LoadStatistics(StatisticScope.Game);

        // Restore post load stuffs
        yield return gameController.InitialisePostLoad();

        gameController.researchHandler.RefreshCurrentPoints();

        Print("LOAD game " + gameController.saveSystemGame.ActualSaveKey);
        CurrentlyLoading = false;
        loadCompleted.Set(true);
    }

    private void CheckValues(Game gameController)
    {
        foreach (ResourcesContainer container in gameController.resourcesHandler.resourceContainers.Values)
        {
            Debug.Log(container);
        }
    }

    /// <summary>
    /// Does the player even have a game to load?
    /// </summary>
    public bool HasGameToLoad(int slot=-1)
    {
        if (!GConfig.I.enableLoading)
        {
            return false;
        }

        try
        {
            return Game.I.PlayerProfileData.HasGameToLoad(slot);
        }
        catch (System.Exception)
        {
            Debug.LogError("Error when checking HasGameToLoad");
            return false;
        }
    }

    public IEnumerator Delete()
    {
        yield return Game.I.PlayerProfileData.SetHasGameToLoadCO(false, false);
        SS.Delete();
    }

    // EXPERIMENTAL CUSTOM SAVE/LOAD NAMING:
    /// <summary>
    /// Checks for the presence of a specific named save game without loading it.
    /// </summary>
    public bool HasNamedGame(string saveGameName)
    {
        ISaveSystem saveSystem = Game.I.saveSystemGame;
        saveSystem.ForceSaveKey("game_"+ saveGameName);
        bool res = saveSystem.ExistsFile();
        saveSystem.ForceSaveKey("game"); // SET BACK ORIGINAL SAVE KEY
        return res;
    }

    /// <summary>
    /// Checks for the presence of a specific named save and enter the game if one is found:
    /// </summary>
    public bool LoadNamedGame(string saveGameName)
    {
        ISaveSystem saveSystem = Game.I.saveSystemGame;
        string name = "game_" + saveGameName;
        saveSystem.ForceSaveKey(name);
        bool hasGameToEnter = saveSystem.ExistsFile();

        if (hasGameToEnter)
        {
            Debug.LogWarning($"Loading immediate savegame: {name}");
            Game.I.startGameController.LoadGame_Immediate(false);
        }

        Debug.LogWarning($"No savegame found: {name}");
        saveSystem.ForceSaveKey("game"); // SET BACK ORIGINAL SAVE KEY
        return hasGameToEnter;
    }

    public bool DecriptNamedGame(string saveGameName)
    {
        ISaveSystem saveSystem = Game.I.saveSystemGame;
        string name = "game_" + saveGameName;
        saveSystem.ForceSaveKey(name);
        bool hasGameToEnter = saveSystem.ExistsFile();

        if (hasGameToEnter)
        {
            Debug.LogWarning($"Loading immediate savegame: {name}");
            Game.I.startGameController.LoadGame_Immediate(true);
        }

        Debug.LogWarning($"No savegame found: {name}");
        saveSystem.ForceSaveKey("game"); // SET BACK ORIGINAL SAVE KEY
        return hasGameToEnter;
    }

    /// <summary>
    /// Saves a named game data with a specific name to use in loading.
    /// </summary>
    /// <param name="saveGameName">Name to identify the savgame by. Must be unqiue across all saves.</param>
    public void SaveNamedGame(string saveGameName)
    {
        ISaveSystem saveSystem = Game.I.saveSystemGame;
        saveSystem.ForceSaveKey("game_" + saveGameName);
        Save(Game.I);
        saveSystem.Save();
        saveSystem.ForceSaveKey("game"); // SET BACK ORIGINAL SAVE KEY
    }

    public void Copy(string saveGameName, string newName)
    {
        ISaveSystem saveSystem = Game.I.saveSystemGame;
        saveSystem.ForceSaveKey(saveGameName);
        if (saveSystem.ExistsFile())
        {
            saveSystem.CopyTo(newName);
        }
        
        saveSystem.ForceSaveKey("game"); // SET BACK ORIGINAL SAVE KEY
    }

    public void Clear()
    {
        GameDefsData.Clear();
    }

    /// <summary>
    /// Prepare all data for saving before launching the serialization.
    /// </summary>
    public void PreSave()
    {
        Game.I.WorldPosForSaving = Game.I.WorldPos;
        List<Creature> creatures = Game.I.creaturesHandler.GetAllCreatures();
        foreach (Creature creature in creatures)
        {
            if (creature == null)
            {
                Debug.LogError("Trying to save a null creature... skip");
                continue;
            }
            creature.SetPos(creature.tr.position, true);
        }
    }
}
