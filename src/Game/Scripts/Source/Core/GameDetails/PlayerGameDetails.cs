using System;
using UnityEngine;

[Serializable]
public class MainData : ISaveData {
	public int apocalypseReasonIndex;
	public string gameVersion;
	
	public bool showAllPages;
	public bool showAllPagesTabsOnly;
	public bool sentientDomains;
	
	public bool dilemmaEncountered;
	
	//@note: if we wanted to make it possible to keep playing after game over this should could saved as playerPrefs (so it's kept between game sessions)
	public bool dilemmaTrust;
	public bool DilemmaTrust {
		get {
			if (TConfig.I.ForceTrust) {
				return true;
			}

			return this.dilemmaTrust;
		}
	}

	/// <summary>
	/// between 0 and 10
	/// since we can't make it make changes to the current game
	/// used only when starting a new game
	/// </summary>
	public int masteryLevel;

	public int uniqueVersion;
	public int saveVersion;
	
	public BoonsSaveData BoonsSaveData = new BoonsSaveData();
}

// contains platform doodads and basic non-encoded stuff
public class PlayerGameDetails : IClearable, ISaveable {
	public ISaveData SaveData {
		get { return this.saveData; }
	}
	public MainData saveData = new MainData();

	public DifficultyChoice difficulty = DifficultyChoice.NORMAL;
	
	public string playerElderName;
	
	public string LastDeadReason { get; set; }
	public Creature LastDeadPip { get; set; }

	public string personaName { 
		get {
			if (!PlatformManager.Initialized) {
				return "";
			}
			
			return PlatformManager.GetPersonaName();
		} 
	}

	public Texture2D playerIcon {
		get {
			if (!PlatformManager.Initialized) {
				return null;
			}
			
			return PlatformManager.GetPlayerIcon();
		}
	}

	public static string[] AllGameLanguages {
		get {
			return new string[] {
				"english",
				"italian",
				"french",
				"german",			
				"spanish",
				"latam",
				"dutch",
				"polish",
				"chinese",
				"japanese",
				"brazilian",
				"russian",
				"korean",
			};
		}
	}
	
	public static string[] availableGameLanguages {
		get {	//@demoSave
			if (GConfig.I.demoEnabled || !VersionChecker.EXPERIMENTAL) {
				return new string[] {
					"english",
					"italian",
					"french",
					"german",
					"polish",
					"chinese",
				};
			}

			return AllGameLanguages;
		}
	}
	
	public static string defaultGameLanguage {
		get {
			if (!PlatformManager.Initialized) {
				return "english";
			}

			return PlatformManager.GetCurrentGameLanguage();
		}
	}
	
	public void Clear() {
		var mastery = this.saveData.masteryLevel;
		this.saveData = new MainData();
		this.saveData.masteryLevel = mastery;
		
		this.playerElderName = GConfig.I.DefaultElderName;
	}

	public void Initialise() {
		if (!PlatformManager.Initialized) {
			if (DConfig.I.steamVerbose) {
				Debug.LogWarning("[Platform] PlatformManager NOT INITIALIZED");
			}
		}
	}

	public void InitialiseNewGameStart() {
		saveData.apocalypseReasonIndex = CRandom.I.Int(GConfig.I.nApocalypseReasons);
	}
}
