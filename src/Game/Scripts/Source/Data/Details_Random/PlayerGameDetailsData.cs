/*
 * Saves and restores the player's name and chosen difficulty, plus the MainData held on
 * PlayerGameDetails. Connect must be called before Save or Load, since both reach
 * playerGameDetails.saveData through the stored reference.
 */
using UnityEngine;

public class PlayerGameDetailsData : AbstractSaveData {
	private string playerName;
	private int currentDifficulty;

	private PlayerGameDetails playerGameDetails;
	
	public void Connect(PlayerGameDetails playerGameDetails) {
		this.playerGameDetails = playerGameDetails;
	}

	public void SetValues(PlayerGameDetails playerGameDetails) {
		playerName = playerGameDetails.playerElderName;
		// The difficulty enum is kept as its integer value.
		currentDifficulty = (int)playerGameDetails.difficulty;
	}
	
	public void GetValues(PlayerGameDetails playerGameDetails) {
		playerGameDetails.playerElderName = playerName;

		// Difficulty is restored through the difficulty handler rather than written back onto the
		// passed object.
		Game.I.difficultyHandler.SetDifficultyChoice((DifficultyChoice)currentDifficulty);
	}
	
	public void Save() {
		// The version is stamped before the MainData is serialized, so the written copy carries
		// it.
		playerGameDetails.saveData.saveVersion = VersionChecker.UNIQUE_VERSION;

		SS.SetString("PlayerGameDetailsDataplayerName", playerName);
		SS.SetInt("PlayerGameDetailsDatacurrentDifficulty", currentDifficulty);
		SS.SetSerialized<MainData>("PlayerGameDetailsSaveData", playerGameDetails.saveData);
	}
	
	public void Load() {
		playerName = SS.GetString("PlayerGameDetailsDataplayerName");
		currentDifficulty = SS.GetInt("PlayerGameDetailsDatacurrentDifficulty");
		playerGameDetails.saveData = SS.GetSerializedOrNew<MainData>("PlayerGameDetailsSaveData");
	}
}
