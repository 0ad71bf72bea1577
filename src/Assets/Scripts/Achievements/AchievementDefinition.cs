/*
 * Asset holding one achievement's settings; it is read by AchievementData and filtered on enabled
 * when AchievementsHandler loads it.
 */
using UnityEngine.UI;
using UnityEngine;

public class AchievementDefinition : ScriptableObject {

	public AchievementCheckLogic logic;
	public int TargetValue;
	public UnlockTrigger unlockTrigger = new UnlockTrigger();
	public string key;
	public bool checkAtWin;
	public bool hidden;
	public bool enabled;
}
