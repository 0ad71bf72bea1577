/*
 * Base for components that decide how many targets an event affects: all, a fixed count or a
 * percentage, optionally scaled by the event's threat. The threat formulas pass through
 * MultiplierForThreat and, for percentages, village size, a threat-based cap and ScaleOnRoll
 * before clamping to 0..1. The related EventLogic, found lazily on this object or a parent,
 * supplies the event definition and its current threat. Subclasses provide CheckSelectionAvailable
 * and the text hooks used to build keys and tooltips.
 */
using UnityEngine;
using System.Linq;
using Cat.Localization;
using System;

public abstract class EventSelector : MonoBehaviour
{
	[Header("Type")]
    public bool isMain;
	[Header("Amount")]
	public bool select_all;
	[Range(0, 1)]
	public float select_percent = 0; //zero means not value-set
    /// <summary>
    /// Any positive select_percent switches the selector to percent mode, which affects IsPlural
    /// and NumberText.
    /// </summary>
    public bool IsPercentBased { get { return select_percent > 0; } }
	public bool select_chained;

	public int minTargets; //min for enough checks.
	public int requiredMinTargets; //requirement for event checks (e.g.min 3 targets)

	/// <summary>
	/// Village size beyond this many pips adds SIZE_FACTOR/1000 to the percentage per pip.
	/// </summary>
	static int ZERO_SIZE_PIPS = 15;
	static int SIZE_FACTOR = 5;
	
	public bool threatBased;
	public int select_n = 1;//should be unsigned
	public int SelectionThreat { get { return RelatedEventLogic.eventDefinition.CurrentThreatForParametric; } }

	public bool useThreatForMin;

	/// <summary>
	/// Example with select_percent 0.1, threat 3 and power multipliers of 1: the linear multiplier
	/// 3 gives 0.3. A village size of 25 adds (25-15)*5/1000 = 0.05 at full effectiveness, giving
	/// 0.35, which is under the cap of 0.2+0.1*3 = 0.5. ScaleOnRoll may then reduce it before the
	/// final clamp.
	/// </summary>
	public float PercentFromFormula(int forcedThreat = -1, bool affectedByVillageSize = true)
	{
		float basePerc = this.select_percent;
		int chosenThreat = forcedThreat >= 0 ? forcedThreat : SelectionThreat;
		
		
		Debug.Log($"[SELECT] selecting percent {this.select_percent} for threat {chosenThreat}");
		float multiplier = MultiplierForThreat(chosenThreat, RelatedEventLogic.eventDefinition);
		float result1 = (multiplier * basePerc);

		float result = result1;

		Debug.Log($"[SELECT] selecting percent base {result} for threat {chosenThreat}");

		if (affectedByVillageSize && EventController.VILLAGE_SIZE_AFFECTS_SELECTION)
		{
			float sizeIncrease = Mathf.Max(0, Game.I.pipsHandler.VillageSize - ZERO_SIZE_PIPS) * SIZE_FACTOR / 1000f;

			// Difficulty modifiers above 1 do not amplify the size bonus.
			float effectiveness = Mathf.Min(Game.I.difficultyHandler.DifficultyThreatModifier, 1f);//at uncanny, experimental should have no effects

			result1 += sizeIncrease * effectiveness;

			Debug.Log($"[SELECT] With size increase, base is {result} ({multiplier} * {basePerc}). SIZE INCREASE {sizeIncrease} DIFF MULT {effectiveness}. FINAL RESULT IS {result1}");
		}

		float maxPercent = 0.2f + (0.1f * chosenThreat);

		result1 = Mathf.Min(result1, maxPercent);
		Debug.Log($"[SELECT] Due to max-with-threat {chosenThreat} being {maxPercent}, result is set to {result1}");

		// The RelatedEventLogic call earlier in this method has already resolved
		// _relatedEventLogic, which is read directly here.
		if (EventController.ScaleEffectsOnRoll)
		{
			result1 = ScaleOnRoll(_relatedEventLogic.eventDefinition.GetMainClass().scale,result1, Game.I.PredictionBattleHandler.currentEventFulfilled);
			Debug.Log($"[SELECT] After scaling on roll: {result1}");
		}

		result1 = Mathf.Clamp01(result1);


		Debug.Log($"[SELECT] Final percent result: {result1}");

		return result1;
	}

	/// <summary>
	/// Rounds to the nearest integer; for example, select_n 2 at threat 4 with the linear
	/// multiplier 4 gives 8.
	/// </summary>
	public int FixedFromFormula(int forcedThreat = -1)
	{
		int baseN = this.select_n;
		int chosenThreat = forcedThreat >= 0 ? forcedThreat : SelectionThreat;

		Debug.Log($"[SELECT] selecting fixed starting from base {this.select_n} due to threat {chosenThreat}");
		float multiplier = MultiplierForThreat(chosenThreat, RelatedEventLogic.eventDefinition);
		int result = Mathf.RoundToInt(multiplier * baseN);

		Debug.Log($"[SELECT] Final fixed result: {result}");

		return result;
	}

	/// <summary>
	/// Shared across all selectors: ScaleOnRoll recomputes it only when no events are being shown,
	/// so during event display it keeps the last computed ratio.
	/// </summary>
	public static float currentEventDefenseRatio = 0f;
	static bool VERBOSE_SCALE_ON_ROLL = false;

	/// <summary>
	/// Linear mode maps threat 0 and 1 to 1 and 2..7 to their own value; any other value, negative
	/// ones included, falls to 7. The per-kind power multiplier is applied only when it differs
	/// from 1 by more than 0.01, and the result is never below 1.
	/// </summary>
	public static float MultiplierForThreat(int threat, EventDefinition eDef)
	{
		float multi_int;
		switch (threat)
		{
			case 0:
			case 1:
				multi_int = 1;
				break;
			case 2:
				multi_int = 2;
				break;
			case 3:
				multi_int = 3;
				break;
			case 4:
				multi_int = 4;
				break;
			case 5:
				multi_int = 5;
				break;
			case 6:
				multi_int = 6;
				break;
			case 7:
				multi_int = 7;
				break;
			default:
				{
					multi_int = 7;
					break;
				}
		}

		if (EventController.NonLinearThreatEffectScaling)
		{
			int multi_constant = 2;
			int multi_deltaPower = 5;
			int multi_deltaOffset = 1;

			int effectLowerClamp = 1;

			threat = Mathf.Clamp(threat, 0, 7);
			// Non-linear mode uses (threat+1)^2/5: threat 3 gives 16/5 = 3.2 and threat 7 gives
			// 12.8. Threat 0 gives 0.2, which the lower clamp raises to 1.
			multi_int = (Mathf.Pow(threat + multi_deltaOffset, multi_constant)) / (float)multi_deltaPower;
			multi_int = Mathf.Clamp(multi_int, effectLowerClamp, multi_int);
		}
		Debug.Log($"[SELECT] effect multiplier due to threat {threat} is {multi_int}");

		if (eDef.IsMinor)
		{
			if (Math.Abs(EventController.EFFECT_POWER_MULTIPLIER_MINI - 1) > 0.01f)
			{
				multi_int *= EventController.EFFECT_POWER_MULTIPLIER_MINI;
				Debug.Log($"[SELECT] effect multiplier changed by additional power (mini) of {EventController.EFFECT_POWER_MULTIPLIER_MINI} to {multi_int}");
			}
		}
		else if (eDef.IsLucky())
		{
			if (Math.Abs(EventController.EFFECT_POWER_MULTIPLIER_GOOD - 1) > 0.01f)
			{
				multi_int *= EventController.EFFECT_POWER_MULTIPLIER_GOOD;
				Debug.Log($"[SELECT] effect multiplier changed by additional power (good) of {EventController.EFFECT_POWER_MULTIPLIER_GOOD} to {multi_int}");
			}
		}
		else
		{
			if (Math.Abs(EventController.EFFECT_POWER_MULTIPLIER_BAD - 1) > 0.01f)
			{
				multi_int *= EventController.EFFECT_POWER_MULTIPLIER_BAD;
				Debug.Log($"[SELECT] effect multiplier changed by additional power (bad) of {EventController.EFFECT_POWER_MULTIPLIER_BAD} to {multi_int}");
			}
		}

		multi_int = Mathf.Clamp(multi_int, 1, multi_int);
		return multi_int;
	}

	/// <summary>
	/// Shrinks a value by how unfavourable the defense/attack split is for this kind of event. A
	/// good event uses the defense ratio, a bad one the attack ratio. Ratios are capped at 0.75 and
	/// rescaled to 0..1, so defense 0.3 on a good event gives 0.4, a multiplier Lerp(0.5, 1, 0.4) =
	/// 0.7 and 70% of the value.
	/// </summary>
	public static float ScaleOnRoll(ScaleDefinition scale, float value, bool goodEvent)
	{
		//use current values from Game to see if we are not showing events. if we are showing, we will abide by the EventBattle. if not, recalculate (make it consistent between predictions and visions (rips))
		if (!Game.I.IsShowingEvents())
		{
			currentEventDefenseRatio = Game.I.PredictionBattleHandler.CurrentChanceBetweenAttackAndDefense(scale);
			if (VERBOSE_SCALE_ON_ROLL) Debug.Log($"[SELECT] RISK-CHANGE recomputing defense ratio");
		}

		float defenseRatio = currentEventDefenseRatio;
		float attackRatio = 1f - defenseRatio;

		float maxBase = 0.75f;
		float ratioPercent = Mathf.Min(goodEvent ? defenseRatio : attackRatio, maxBase) / maxBase;

		float multi = Mathf.Lerp(0.5f, 1f, ratioPercent);

		// The multiplier is at most 1, so for non-negative values this can only keep or lower
		// them.
		float evaluate = Mathf.Min(value, value * multi);
		if (VERBOSE_SCALE_ON_ROLL)
		{
			if (goodEvent) Debug.Log($"[SELECT] RISK-CHANGE event GOOD adjusted from {value} to {evaluate} with multiplier {multi} due to ratioPercent {ratioPercent} (defense {defenseRatio})");
			else Debug.Log($"[SELECT] RISK-CHANGE event BAD adjusted from {value} to {evaluate} with multiplier {multi} due to ratioPercent {ratioPercent} (attack {attackRatio})");
		}

		value = evaluate;

		return value;
	}


	/// <summary>
	/// With threatBased off, the threat argument is ignored and the raw serialized value is
	/// returned.
	/// </summary>
	public int ActualSelectionN(int threat)
	{
		if (threatBased)
		{
			return FixedFromFormula(threat);
		}
		else
		{
			return select_n;
		}
	}

	public float ActualSelectionPercent(int threat, bool affectedByVillageSize)
	{
		if (threatBased)
		{
			return PercentFromFormula(threat, affectedByVillageSize);
		}
		else
		{
			return select_percent;
		}
	}

	/// <summary>
	/// Threat-based minimums take the largest of the constraint, the threat and minTargets; for
	/// example, constraint 2, threat 4 and minTargets 1 give 4.
	/// </summary>
	public int ActualMinimumTargets(int threat)
	{
		if (threatBased)
		{
			return Mathf.Max(MinTargetsConstraint, Mathf.Max(threat, minTargets));
		}
		else
		{
			return minTargets;
		}
	}
	/// <summary>
	/// A requiredMinTargets of 0 disables the constraint completely, even in threat mode.
	/// </summary>
	public int MinTargetsConstraint
	{
		get
		{
			if (this.requiredMinTargets == 0)
			{
				return 0;
			}
			else if (useThreatForMin && threatBased)
			{
				// Reads the field directly, so it relies on RelatedEventLogic or the serialized
				// reference having set it already.
				int threat = _relatedEventLogic.eventDefinition.CurrentThreatForParametric;
				int requirement = Mathf.Max(threat, minTargets);
				requirement = Mathf.Max(requiredMinTargets, requirement); //at least the constraint
				return requirement;
			}
			else
			{
				return requiredMinTargets;
			}
		}
	}

	/// <summary>
	/// Serialized or lazily filled by RelatedEventLogic; several members read it without going
	/// through the property.
	/// </summary>
	public EventLogic _relatedEventLogic;

	public abstract bool CheckSelectionAvailable(out string error);

	public virtual Vector3 GetGlobalFxPosition()
	{
		Vector3 result = Vector3.zero;
		return result;
	}

	//used by MapAdd...
	public virtual bool TestAddConstraints()
	{
		return false;
	}

	public virtual GameDefinitionType DefinitionType { get { return GameDefinitionType.NONE; } }

	/// <summary>
	/// Number is always the raw select_n, even for percent or threat-based selectors; the text
	/// carries the mode.
	/// </summary>
	public SelectionResult PotentialSelectionResult
	{
		get
		{
			bool debug = EffectRecapUI.VERBOSE_SELECTION_RESULT;
			if (debug)
			{
				Debug.LogError("SELECTION RESULT (PotentialSelectionResult EventSel) TargetsText: " + NumberText);
			}

			return new SelectionResult
			{
				TargetsText = NumberText,
				IsPlural = IsPlural,
				Number = select_n,
			};
		}
	}

	/// <summary>
	/// Every mode except a plain fixed count reads as plural; a fixed count is plural only above 1.
	/// </summary>
	public bool IsPlural
	{
		get
		{

			if (select_all)
			{
				return true;
			}
			else if (IsPercentBased)
			{
				return true;
			}
			else if (threatBased)
			{
				return true;
			}
			else
			{
				return select_n > 1;
			}
		}
	}

	public virtual string GetFiltersText(bool plural = false)
	{
		return "";
	}

	public virtual string TypeText
	{
		get
		{
			return "";
		}
	}

	/// <summary>
	/// Percentages are written as whole percent, so 0.25 becomes "25%". Threat-based values are
	/// wrapped in the localized "per_level" text. Vague mode returns early without the gold colour,
	/// which only the exact text gets.
	/// </summary>
	public string NumberText
	{
		get
		{

			if (select_all)
			{
				return LocalizationEngine.GetText("selection_all");
			}
			else
			{
				string str = "";
				if (IsPercentBased) str += $"{select_percent * 100}%";
				else str += select_n.ToString();

				if (threatBased)
				{
					str = LocalizationEngine.GetText("per_level", str);
				}

				if (GConfig.I.VagueSelectionValues)
				{
					if (IsPercentBased) return EventEffect.PercentToText(select_percent);
					if (threatBased) return EventEffect.TextForVagueThreat(select_percent, select_n);
					return str;
				}

				str = str.Colorize(ColorHelper.GoldenFizz);

				return str;
			}
		}
	}

	public virtual string[] TooltipParams { get; set; }

	/// <summary>
	/// The key comes from the lowercased concrete type name with "_N" appended when plural, and
	/// TooltipKey and TooltipText add the "tp_" prefix.
	/// </summary>
	public string Key { get { string key = "event_selector_" + GetType().Name.ToLower(); if (IsPlural) key += "_N"; return key; } }
	public string TooltipKey { get { string key = "tp_" + Key; return key; } }
	public string TooltipText { get { return LocalizationEngine.GetText("tp_" + Key, TooltipParams); } }


	/// <summary>
	/// Looks first on this GameObject, then on parents including inactive ones, and keeps the first
	/// hit in the field.
	/// </summary>
	public EventLogic RelatedEventLogic
	{
		get
		{
			if (ObjectUtils.IsNull(_relatedEventLogic))
			{
				_relatedEventLogic = GetComponent<EventLogic>();
			}
			if (ObjectUtils.IsNull(_relatedEventLogic))
			{
				_relatedEventLogic = GetComponentsInParent<EventLogic>(true)[0];
			}
			return _relatedEventLogic;
		}
		set { _relatedEventLogic = value; }
	}
}
