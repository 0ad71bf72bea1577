/*
 * Loads enabled achievement assets from Resources and evaluates them. Initialise must run first,
 * because it builds achievementDatas, and that list stays null when achievements are disabled in
 * config. CheckAchievements tests pending entries and TriggerAchievementCompletion forces them.
 * Both end in TriggerCompletion, which marks the entry, unlocks it on the platform and sends
 * analytics.
 */
using System.Collections.Generic;
using Cat.Localization;
using UnityEngine;
using UnityEngine.Analytics;

public class AchievementsHandler {

	Sprite achievementSprite;

    public List<AchievementData> achievementDatas;

	public void Initialise() {
		if (!GConfig.I.EnableAchievements) {
			return;
		}

		achievementSprite = Game.I.spritesHandler.achievementSprite;
		LoadAchievementsData ();
	}

    public void ResetAllStats() {
        PlatformManager.Instance.ResetAllStats();
    }

	public void TriggerAchievementCompletion(AchievementCheckLogic logic) {
		if (!GConfig.I.EnableAchievements) {
			return;
		}

		foreach (AchievementData d in achievementDatas) {
			if (d.definition.logic == logic && !d.alreadyComplete) {
				TriggerCompletion (d);
			}
		}
	}

	public void CheckAchievements (bool checkAtWin = false) {
		if (!GConfig.I.EnableAchievements) {
			return;
		}

		foreach (AchievementData d in achievementDatas) {
			if (!d.alreadyComplete) {
				// Only entries whose checkAtWin matches the argument are tested, so the ordinary
				// pass and the win pass each see a separate set.
				if (checkAtWin == d.CheckAtWin) {
					if (d.IsComplete ()) {
						TriggerCompletion (d);
					}
				}
			}
		}

        // Stats are pushed to the platform after every pass, whether or not anything completed.
        if (PlatformManager.Initialized) {
            PlatformManager.Instance.RegisterStats();
        }
	}

	void TriggerCompletion(AchievementData achievementData) {
		Debug.Log ("Completed achievement: " + achievementData.Key);
		// Marked before reporting, so later passes skip this entry even when the platform is not
		// initialised.
		achievementData.alreadyComplete = true;

        if (PlatformManager.Initialized) {
            PlatformManager.Instance.UnlockAchievement(achievementData);
        }

        AnalyticsHelper.Send("achievement_obtained",
            new Dictionary<string, object>(){{"achievementName", achievementData.Key}}, true);
	}

	void LoadAchievementsData () {
        achievementDatas = new List<AchievementData>();

		AchievementDefinition[] defs = Resources.LoadAll<AchievementDefinition> ("Achievements");
		foreach (AchievementDefinition def in defs) {
			if (def.enabled) {
				switch (def.logic) {
				// Entries with Disabled logic become StatAD and are judged by their unlock
				// trigger; every other logic value uses LogicCheckedAD.
				case AchievementCheckLogic.Disabled:
					AddAD<StatAD> (def);
					break;
				default:
					AddAD<LogicCheckedAD> (def);
					break;
				}
			}
		}
	}

	AchievementData AddAD<T>(AchievementDefinition def) where T : AchievementData, new() {
		T newAD = new T();

		newAD.definition = def;
		achievementDatas.Add (newAD);

		return newAD;
	}

	/// <summary>
	/// Needs Initialise to have built the list, since this method does not check the config flag.
	/// </summary>
	public void PrintStatus() {
		string s = "ACHIEVEMENTS STATUS";
		foreach (AchievementData d in achievementDatas) {
			s += "\n" + d.definition.name;
			if (d.alreadyComplete) {
				s += "\t<color=yellow> COMPLETED!</color>";
			} else {
				s += "\tnot complete";
			}
		}
		Debug.LogError (s);
	}
}
