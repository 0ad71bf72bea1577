/*
 * Carries the current day, the last future season, the play-time totals and the next-UID counters
 * for creatures, buildings and predictions between the running game and save storage. SetValues
 * snapshots the live values and Save writes them together with the game's own save data object.
 * Load reads them back and GetValues applies them.
 */
using UnityEngine;

public class GameControllerData : AbstractSaveData
{
	public void SetValues(Game controller)
	{
		currentDay = Game.CurrentDay;
		lastFutureSeason = Game.I.yearController.last_future_season;
		// Play times are truncated to whole numbers when stored.
		totalPlayTime = (int)Game.I.playTimeHandler.CurrentStoryTotalPlayTime;
		totalUnpausedPlayTime = (int)Game.I.playTimeHandler.TotalUnpausedPlayTime;

		creatureUIDS = Creature.UIDs.Current;
		buildingUIDS = Building.UIDs.Current;
		predictionsUIDS = EventPrediction.UIDs.Current;
	}

	public void GetValues(Game controller)
	{
		// The day is set before the game is marked as just loaded, and the stored season is
		// applied after that.
		controller.SetDay(currentDay, true);
		controller.SetJustLoaded();

		Game.I.yearController.last_future_season = this.lastFutureSeason;
		Game.I.yearController.ForceCurrentSeason(false, false);

		Game.I.playTimeHandler.CurrentStoryTotalPlayTime = this.totalPlayTime;
		Game.I.playTimeHandler.TotalUnpausedPlayTime = this.totalUnpausedPlayTime;

		// Counters of zero or less are raised to 1 before each factory is reloaded, so a stored 0
		// restarts at 1.
		if (creatureUIDS <= 0)
			creatureUIDS = 1;
		Creature.UIDs.LoadFactory(creatureUIDS);

		if (buildingUIDS <= 0)
			buildingUIDS = 1;
		Building.UIDs.LoadFactory(buildingUIDS);

		if (predictionsUIDS <= 0)
			predictionsUIDS = 1;
		EventPrediction.UIDs.LoadFactory(predictionsUIDS);
	}

	public void Save()
	{
		SS.SetInt("game_controller_current_day", currentDay);
		// The season is stored as its integer value, and Load casts it back.
		SS.SetInt("year_controller_last_future_season", (int)lastFutureSeason);
		SS.SetInt("game_totalPlayTime", totalPlayTime);
		SS.SetInt("game_totalUnpausedPlayTime", totalUnpausedPlayTime);
		
		SS.SetSerialized("GameControllerSaveData", Game.I.saveData);

		SS.SetInt("creatureUIDS", creatureUIDS);
		SS.SetInt("buildingUIDS", buildingUIDS);
		SS.SetInt("predictionsUIDS", predictionsUIDS);
	}

	public void Load()
	{
		currentDay = SS.GetInt("game_controller_current_day");
		lastFutureSeason = (Season)SS.GetInt("year_controller_last_future_season");
		totalPlayTime = SS.GetInt("game_totalPlayTime");
		totalUnpausedPlayTime = SS.GetInt("game_totalUnpausedPlayTime");

		// The game's save data is replaced directly here, or created new when the key is missing,
		// and GetValues does not touch it.
		Game.I.saveData = SS.GetSerializedOrNew<GameControllerSaveData>("GameControllerSaveData");

		// Missing counters default to 1.
		creatureUIDS = SS.GetInt("creatureUIDS", 1);
		buildingUIDS = SS.GetInt("buildingUIDS", 1);
		predictionsUIDS = SS.GetInt("predictionsUIDS", 1);
	}

	public override string ToString()
	{
		string str = "";
		str += string.Format("Today is: {0}", currentDay);
		str += string.Format("\nTotal play time: {0}", totalPlayTime);

		return str;
	}

	// Post process before deserialization
	/////////////////////////////////////////////////////////
	private int currentDay;
	private Season lastFutureSeason;
	private int totalPlayTime;
	private int totalUnpausedPlayTime;

	private int creatureUIDS;
	private int buildingUIDS;
	private int predictionsUIDS;
	/////////////////////////////////////////////////////////
}
