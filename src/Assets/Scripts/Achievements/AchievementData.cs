/*
 * Decides whether each achievement is met. AchievementData caches completion: IsComplete runs the
 * subclass's CheckComplete only until it first returns true, and after that answers from
 * alreadyComplete. StatAD defers to the definition's unlock trigger. LogicCheckedAD switches on
 * the definition's logic and reads live game state through the Game.I handlers.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Analytics;

public abstract class AchievementData {

	public AchievementDefinition definition;
    /// <summary>
    /// Set true here or by AchievementsHandler when completion is triggered; once it is true,
    /// CheckComplete is no longer called.
    /// </summary>
    public bool alreadyComplete;
	public string Key { get { return definition.key; } }
	public bool CheckAtWin { get { return definition.checkAtWin; } }

	public bool IsComplete() {
		if (alreadyComplete) {
			return alreadyComplete;
		}

		bool isNowComplete = CheckComplete();
		if (isNowComplete) {
			alreadyComplete = isNowComplete;
		}

		return isNowComplete;
	}

    protected abstract bool CheckComplete();
}

public class StatAD : AchievementData {
	protected override bool CheckComplete () {
		return definition.unlockTrigger.CheckTrigger ();
	}
}

public class LogicCheckedAD : AchievementData {
	public AchievementCheckLogic Logic { get { return definition.logic; } }
	/// <summary>
	/// Integer target from the definition. Percentage checks divide it by 100, while counting
	/// checks compare against it directly.
	/// </summary>
	public int Target { get { return (int)definition.TargetValue; } }

	protected override bool CheckComplete () {
		switch (Logic) {
		case AchievementCheckLogic.Records:
			int totalEvents = Game.I.unlocksHandler.NTotalElements;
			// Compares the ratio of encountered to total Agepedia elements with Target percent: 30
			// of 120 gives 0.25, which passes with Target 25.
			return ((float)Game.I.unlocksHandler.NEncounteredElements) / totalEvents >= Target/100f;
		case AchievementCheckLogic.FullAgepedia:
			int totalEvents2 = Game.I.unlocksHandler.NTotalElements;
			return Game.I.unlocksHandler.NEncounteredElements >= totalEvents2;
		case AchievementCheckLogic.Memories:
			int totalMemories = MonoSingleton<MechanicsHandler>.I.TotalUnlockableMemories();
			return ((float)MonoSingleton<MechanicsHandler>.I.CurrentUnlockedMemories ()) / totalMemories >= Target/100f;
		case AchievementCheckLogic.Vip_Encounter:
			foreach (Pipo p in Game.I.pipsHandler.GetAllAliveAdultPips()) {
				if (p.IsVip) {
					return true;
				}
			}
			return false;
		case AchievementCheckLogic.Job_Encounter:
			foreach (Pipo p in Game.I.pipsHandler.GetAllAliveAdultPips()) {
				if (p.IsProfessional) {
					return true;
				}
			}
			return false;
		case AchievementCheckLogic.FullTree:
			return Game.I.researchHandler.HasDiscoveredAllBuildings();
		case AchievementCheckLogic.FullBuildings:
			foreach (MapTerrain t in Game.I.mapController.GetAllInnerTerrains()) {
				// Fails as soon as any walkable inner terrain has no building; tiles that are not
				// walkable are ignored.
				if (t.Definition.walkable && !t.HasBuilding()) {
					return false;
				}
			}
			return true;
		case AchievementCheckLogic.Build_Warehouses:
			List<Building> listB = Game.I.buildingsHandler.AllBuildings();
			int counter = 0;
			foreach (Building b in listB) {
				if (b.definition.buildingType2 == BuildingType2.Raw_Storage) {
					counter++;
				}
			}
			return counter >= Target;
		case AchievementCheckLogic.Class_Encounter:
			foreach (Pipo p in Game.I.pipsHandler.GetAllAliveAdultPips()) {
				if (!p.ClassDefinition.IsBaseClass) {
					return true;
				}
			}
			return false;
		case AchievementCheckLogic.CSS_All:
			List<Pipo> list = Game.I.pipsHandler.GetAllAliveAdultPips();
			bool found = false;
			foreach (Pipo p in list) {
				// Passes when any single alive adult has at least Target special states, not when
				// the states are summed across adults.
				if (p.specialStates.Count >= Target) {
					found = true;
					break;
				}
			}
			return found;
		}
		// Any logic value without a case above never completes.
		return false;
	}
}
