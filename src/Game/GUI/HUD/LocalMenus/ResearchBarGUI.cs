/*
 * Drives the research progress bar at the bottom of the HUD. The fill level is stored inverted in
 * the shared material's cutoff value, so a fill of v is written as 1 − v, and the point numbers
 * are passed on to rtpIndicator. AdvanceCompletionCO updates the text at once, then animates the
 * fill over a quarter second, and can end by marking the research complete. Completing sets
 * autoControlIsBlockingAnimation, which stays set until the game's new-day event calls
 * StartNewDay. The chosen, not-chosen and all-researched states each update the indicator and the
 * open button together, and CheckEnabling shows or hides the bar based on whether research is
 * available.
 */
using System.Collections;
using System.Collections.Generic;
using Cat.Localization;
using UnityEngine;

public class ResearchBarGUI : HidingMenuHandler
{
	/// <summary>
	/// Property id looked up once, so every fill write and read reuses the same integer key instead
	/// of the string.
	/// </summary>
	private static readonly int Cutoff = Shader.PropertyToID("_Cutoff");
	public static bool VERBOSE = false;

	public ModValueUI modUI;
	public ResearchTreePoints_Indicator rtpIndicator;

	public Material material;
	public GameObject borderHighlightGo;
	
	public OpenResearchTreeButton openButton;

	private bool _researchBuildingChosen;
	private bool _isCompleted;

	public override void Initialise()
	{
		_researchBuildingChosen = true;

		// These don't need to be in "showTargetAnchoredPosition" because this is allways active at the bottom of the HUD.
		SetPositionDeltas(Vector3.down * -300f, Vector3.zero, Vector3.down * 1); //Show

		InitIdlePosition(GetAnchoredPos());

		base.Initialise();
		
		// Subscribing here lets each new day clear the animation block that CompleteResearch sets.
		Game.I.onStartNewDay += StartNewDay;
	}

	public void ForceFull()
	{
		// Stops a running fill animation so it cannot overwrite the forced value on its next
		// frame; any other coroutine on this component is stopped too.
		StopAllCoroutines();
		SetBarGraphicsTo(1f);
		rtpIndicator.SetMaxReached();
	}
	
	public void ForceEmpty(int target)
	{
		StopAllCoroutines();
		SetBarGraphicsTo(0f);
		
		HidePointsText();
	}
	
	public void ForcePoints(int points, int target)
	{
		StopAllCoroutines();
		// The fill is points over target, for example 30 of 120 gives 0.25; points above the
		// target give a value above 1.
		SetBarGraphicsTo(points * 1f / target);
		SetPointsText(points, target);
	}

	private void SetPointsText(int current, int max)
	{
		rtpIndicator.SetPoints(current, max);
	}
	
	private void HidePointsText()
	{
		rtpIndicator.SetText("-", "-");
	}
	
	private void SetNameText(string s)
	{
	}

	private void SetBarGraphicsTo(float v)
	{
		// The cutoff is inverted, so a fill of 0.25 writes 0.75; CurrentGraphicsPercent undoes
		// this by reading 1 − cutoff.
		material.SetFloat(Cutoff, 1f - v);
	}

	private float CurrentGraphicsPercent()
	{
		return 1f - material.GetFloat(Cutoff);
	}

	/// <summary>
	/// Example: from 40, adding 30, limit 60 sets the text to 70/60 right away, and the bar
	/// animates from 40/60 up to min(70, 60)/60 = 1.
	/// </summary>
	public IEnumerator AdvanceCompletionCO(int fromPoints, int addedPoints, int limit, bool completed = false)
	{
		float startingPosition = fromPoints * 1f / limit;

		if (_isAlreadyAnimating)
		{
			// The earlier animation is cut off partway, so the new one starts from the fill
			// actually on screen rather than from fromPoints, which the old text already went
			// past.
			StopAllCoroutines();

			// We last set text already to the animation's target, so we need to take from the current position
			startingPosition = CurrentGraphicsPercent();
		}

		_isAlreadyAnimating = true;

		var toPoints = fromPoints + addedPoints;
		SetPointsText(toPoints, limit);

		yield return StartCoroutine(CompleteBarFromTo_Percent(startingPosition, Mathf.Min(toPoints, limit) * 1f / limit));

		if (completed)
		{
			CompleteResearch();
		}

		_isAlreadyAnimating = false;
	}

	/// <summary>
	/// True from the start of AdvanceCompletionCO until its animation ends; a stopped run never
	/// clears it, but the run that replaces it sets it again.
	/// </summary>
	private bool _isAlreadyAnimating;

	private IEnumerator CompleteBarFromTo(int from, int to, int limit)
	{
		var fromFloat = from * 1f / limit;
		var toFloat = to * 1f / limit;
		yield return StartCoroutine(CompleteBarFromTo_Percent(fromFloat, toFloat));
	}
	
	/// <summary>
	/// t grows by deltaTime / 0.25 each frame, so the fill takes about a quarter second; Mathf.Lerp
	/// clamps t, so an overshoot on the last frame still lands exactly on to_percent.
	/// </summary>
	private IEnumerator CompleteBarFromTo_Percent(float from_percent, float to_percent)
	{
		SetBarGraphicsTo(from_percent);
		
		float t = 0;
		const float period = 0.25f;

		while (t < 1)
		{
			t += Time.deltaTime / period;
			SetBarGraphicsTo(Mathf.Lerp(from_percent, to_percent, t));
			
			yield return null;
		}
	}

	public bool IsCompleted => _isCompleted;

	public void CompleteResearch()
	{
		_isCompleted = true;
		
		Game.I.audioController.Play("ui_research_complete");
		// Stays set until StartNewDay resets it at the next day's start.
		autoControlIsBlockingAnimation = true;
	}

	public void SetChosen(BuildingDefinition chosenDef)
	{
		if (VERBOSE) Debug.Log("ResaerchBarGUI: Set as chosen - " + chosenDef.name);

		_researchBuildingChosen = true;
		_isCompleted = false;

		SetNameText(chosenDef.GetPrettyName(false));

		openButton.SetChosen(chosenDef);
	}

	public void SetNotChosen(int overflowPoints)
	{
		if (VERBOSE) Debug.Log("ResaerchBarGUI: Set as not chosen.");

		_researchBuildingChosen = false;

		SetNameText(LocalizationEngine.GetText("research_bar_choose"));

		// With no building chosen, leftover points are shown against a maximum of 0; otherwise
		// both fields show dashes.
		if(overflowPoints > 0)
			SetPointsText(overflowPoints, 0);
		else
			HidePointsText();

		openButton.SetNotChosen();
	}

	public void SetAllResearched()
	{
		if (VERBOSE) Debug.Log("ResaerchBarGUI: Set as all researched");

		_researchBuildingChosen = false;

		SetNameText(LocalizationEngine.GetText("research_bar_completed"));

		rtpIndicator.SetAllCompleted();
		
		openButton.SetAllResearched();
	}

	public void StartNewDay()
	{
		autoControlIsBlockingAnimation = false;
	}

	/// <summary>
	/// Coroutine wrapper for callers that expect an IEnumerator; the check runs entirely on the
	/// first step.
	/// </summary>
	public IEnumerator CheckEnablingCO()
	{
		CheckEnabling();
		yield break;
	}

	public void CheckEnabling()
	{
		if (Game.I.researchHandler.IsAvailable())
		{
			// Returning early when already enabled means onEnabling fires only when the bar goes
			// from disabled to enabled.
			if(IsEnabled()) return;

			Enable();
			Game.I.researchHandler.onEnabling.Trigger();
		}
		else
		{
			Disable();
		}
	}

	/// <summary>
	/// Resets the modifier value, empties the bar with dashes as text, clears the hiding phase and
	/// disables the bar.
	/// </summary>
	public void Clear()
	{
		modUI.SetValue(0);

		ForceEmpty(0);
		SetPhaseHidden(false, false, false, false);

		Disable();
	}
}
