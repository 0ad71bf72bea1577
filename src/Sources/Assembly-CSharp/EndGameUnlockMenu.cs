/*
 * Runs the end-of-game score screen as one coroutine. It first shows one row per score type with a
 * positive multiplier, plus a difficulty row. After the panel finishes opening, it counts each row
 * up from zero and then counts up the total. Finally, if daily unlocks are available, it adds
 * unlock progress to the player profile one step per frame. It returns only after something else
 * closes the panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class EndGameUnlockMenu : MonoBehaviour
{
	private MessagePanel messagePanel;

	[Header("Params")]
	public float scoreRisePeriod = 3f;

	public float scoreRiseWait = 1f;

	public float postBarWait = 1f;

	public ValuedIconUI completionTotalUI;

	public UnlockGaugeUI unlockGaugeUI;

	public Transform namesTr;

	public Transform valuesTr;

	public Transform multTr;

	public Transform scoreTr;

	public ValuedIconUI totScoreUI;

	private List<ValuedIconUI> nameUIS;

	private List<ValuedIconUI> valueUIS;

	private List<ValuedIconUI> multUIS;

	private List<ValuedIconUI> scoreUIS;

	public IEnumerator UnlockFlowCO(HighScore highscore, bool testing = false)
	{
		if (nameUIS == null)
		{
			nameUIS = namesTr.GetComponentsInChildren<ValuedIconUI>().ToList();
			// The first component found on each column is dropped, so list index i lines up with
			// ScoreType i. This is done only on the first call.
			nameUIS.RemoveAt(0);
		}
		if (valueUIS == null)
		{
			valueUIS = valuesTr.GetComponentsInChildren<ValuedIconUI>().ToList();
			valueUIS.RemoveAt(0);
		}
		if (multUIS == null)
		{
			multUIS = multTr.GetComponentsInChildren<ValuedIconUI>().ToList();
			multUIS.RemoveAt(0);
		}
		if (scoreUIS == null)
		{
			scoreUIS = scoreTr.GetComponentsInChildren<ValuedIconUI>().ToList();
			scoreUIS.RemoveAt(0);
		}
		int iScoreType2;
		// After this loop iScoreType2 is 9. Index 8 is then shown or hidden by the tower unlock,
		// and index 9 is the difficulty row.
		for (iScoreType2 = 0; iScoreType2 < 9; iScoreType2++)
		{
			float multiplier = Game.I.highScoreHandler.GetMultiplier((ScoreType)iScoreType2);
			if (multiplier > 0f)
			{
				nameUIS[iScoreType2].SetText(Cat.Localization.LocalizationEngine.GetText(string.Format("scoretype_{0}", (ScoreType)iScoreType2)));
				valueUIS[iScoreType2].SetNumber(0);
				// One decimal place, so a multiplier of 1.5 shows "x1.5". The difficulty row below
				// uses no fixed format.
				multUIS[iScoreType2].SetText(string.Format("x{0:F1}", multiplier));
				scoreUIS[iScoreType2].SetNumber(0);
				nameUIS[iScoreType2].SetActive(true);
				valueUIS[iScoreType2].SetActive(true);
				multUIS[iScoreType2].SetActive(true);
				scoreUIS[iScoreType2].SetActive(true);
			}
			else
			{
				nameUIS[iScoreType2].SetActive(false);
				valueUIS[iScoreType2].SetActive(false);
				multUIS[iScoreType2].SetActive(false);
				scoreUIS[iScoreType2].SetActive(false);
			}
		}
		bool hasTower = MonoSingleton<MechanicsHandler>.I.HasUnlocked("doomsdaytower");
		nameUIS[iScoreType2 - 1].SetActive(hasTower);
		valueUIS[iScoreType2 - 1].SetActive(hasTower);
		multUIS[iScoreType2 - 1].SetActive(hasTower);
		scoreUIS[iScoreType2 - 1].SetActive(hasTower);
		float difficultyMultiplier = Game.I.difficultyHandler.DifficultyThreatModifier;
		nameUIS[iScoreType2].SetText(Cat.Localization.LocalizationEngine.GetText("scoretype_difficulty"));
		multUIS[iScoreType2].SetText(string.Format("x{0}", difficultyMultiplier));
		scoreUIS[iScoreType2].SetNumber(0);
		totScoreUI.SetNumber(0);
		unlockGaugeUI.UpdateWithCurrent();
		messagePanel = GetComponent<MessagePanel>();
		messagePanel.OpenMenu(false);
		if (HighscoresScreen.VERBOSE_END_FLOW)
		{
			Cat.Debug.Log("[End] Opening end game unlock menu");
		}
		// Score animation waits until the panel has stopped moving.
		while (messagePanel.IsMoving())
		{
			yield return null;
		}
		if (HighscoresScreen.VERBOSE_END_FLOW)
		{
			Cat.Debug.Log("[End] Start score flow");
		}
		int totScore = 0;
		for (int iScoreType = 0; iScoreType < 9; iScoreType++)
		{
			int score = highscore.GetValue((ScoreType)iScoreType);
			float multiplier2 = Game.I.highScoreHandler.GetMultiplier((ScoreType)iScoreType);
			// For example, a score of 250 with multiplier 1.5 gives 375 points. All nine types are
			// added to the total, even those whose rows were hidden.
			int finalPoints = Mathf.RoundToInt((float)score * multiplier2);
			totScore += finalPoints;
			valueUIS[iScoreType].SetNumber(score);
			// Each row animation is started without being awaited, so all rows rise in parallel
			// while the difficulty row runs.
			StartCoroutine(scoreUIS[iScoreType].ToNumberCO(scoreUIS[iScoreType].textUI, 0, finalPoints, scoreRisePeriod));
		}
		if (HighscoresScreen.VERBOSE_END_FLOW)
		{
			Cat.Debug.Log("[End] Difficulty flow");
		}
		// The bonus is only the part above 1 and is truncated. With totScore 12000 and a modifier
		// of 1.5 it is 6000, giving a final score of 18000.
		int difficultyScore = (int)((float)totScore * (Game.I.difficultyHandler.DifficultyThreatModifier - 1f));
		yield return scoreUIS[iScoreType2].ToNumberCO(scoreUIS[iScoreType2].textUI, 0, difficultyScore, scoreRisePeriod);
		if (HighscoresScreen.VERBOSE_END_FLOW)
		{
			Cat.Debug.Log("[End] End score flow");
		}
		int finalScore = totScore + difficultyScore;
		yield return totScoreUI.ToNumberCO(totScoreUI.textUI, 0, finalScore, scoreRisePeriod);
		if (HighscoresScreen.VERBOSE_END_FLOW)
		{
			Cat.Debug.Log("[End] Rise wait");
		}
		yield return new WaitForSeconds(scoreRiseWait);
		Debug.Log(string.Format("Final score is {0} while the COMPUTED score is {1}", finalScore, Game.I.highScoreHandler.ComputeCurrentGameScore()));
		if (!GConfig.I.enableDailyUnlock || !MonoSingleton<MechanicsHandler>.I.HasUnlocked("MemoryUnlock"))
		{
			unlockGaugeUI.SetActive(false);
		}
		else
		{
			unlockGaugeUI.SetActive(true);
			// Progress is based on totScore without the difficulty bonus, using integer division.
			// So 12000 points give 12 steps and 999 give none.
			int generatedUnlockGems = totScore / 1000;
			PlayerProfileData pData = Game.I.PlayerProfileData;
			int currentProgression = pData.CurrentProgressionCounter;
			Debug.Log("Geneated unlock gems: " + generatedUnlockGems);
			for (int iGem = 0; iGem < generatedUnlockGems; iGem++)
			{
				currentProgression++;
				int nextCount = currentProgression;
				int currTarget = pData.ProgressionTargetPerNextUnlock;
				// The gauge shows the raised count as a fraction of the current target, and the
				// profile counter is forced to that count after each step.
				unlockGaugeUI.gaugeUI.SetValue((float)nextCount * 1f / (float)currTarget);
				pData.ForceProgressionCounter(nextCount);
				unlockGaugeUI.UpdateWithCurrent();
				yield return null;
			}
		}
		if (HighscoresScreen.VERBOSE_END_FLOW)
		{
			Cat.Debug.Log("[End] Waiting for end game panel to close");
		}
		// The coroutine does not close the panel itself. It returns only once the panel is no
		// longer shown.
		while (messagePanel.IsShown())
		{
			yield return null;
		}
	}
}
