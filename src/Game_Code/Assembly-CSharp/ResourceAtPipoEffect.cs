/*
 * Base for event effects that act on village resources. It decides which resource types are in
 * play, how large the amount is and how that amount is worded in tooltips. Subclasses fill two
 * lazily built lists, the available types and the actually chosen types, through the abstract
 * generators. The amount comes from either a fixed value or a percent of current stock, can be
 * scaled by the event's threat multiplier, and is raised to at least minimumValue times that
 * multiplier. Check rejects filters that name resource types outside the enabled expansions, then
 * defers to the base check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class ResourceAtPipoEffect : GameElementEventEffect {

	public bool tradingResources;

	[NonSerialized]
	protected List<ResourceType> _AvailableResTypes;

	protected List<ResourceType> _ActualChosenResources;
	public ResourceSelectionFilters resourceFilters;

	[Header( "Parameters" )]
	public int value;

	[Range( 0f, 1f )]
	public float percent;
	public bool threatBased;

	public override string[] TooltipParams {
		get {
			if ( tradingResources ) {
				// Trading mode names its single available type instead of describing the filter.
				return new string[] { ValueString, AvailableResTypes[0].GetPrettyName( false ) };
			}

			// Plural wording is used for any percent, any value above one or threat scaling; value
			// 1 with no percent reads as singular.
			bool plural = percent > 0f || value > 1 || threatBased;
			return new string[] { ValueString, resourceFilters.GetPrettyName( plural ) };
		}
	}

	public List<ResourceType> AvailableResTypes {
		get {
			if ( _AvailableResTypes == null ) {
				GenerateAvailableResTypes();
			}

			if ( tradingResources ) {
				// In trading mode every read replaces the list with one random entry from it, so
				// after the first read the same single type keeps coming back.
				_AvailableResTypes = new List<ResourceType>() { _AvailableResTypes.ChooseOne( false ) };
			}

			return _AvailableResTypes;
		}
	}

	public List<ResourceType> ActualChosenResources {
		get {
			if ( _ActualChosenResources == null ) {
				GenerateActualChosenResources();
			}

			return _ActualChosenResources;
		}
	}

	protected abstract void GenerateAvailableResTypes();
	protected abstract void GenerateActualChosenResources();

	public override bool Check( out string errorStr ) {

		bool foundUnplayable = false;
		for ( int i = 0; i < resourceFilters.onlyOfTypes.Length; i++ ) {
			// The scan stops at the first type whose MatchesExpansions is false.
			ResourceType rt = resourceFilters.onlyOfTypes[i];
			if ( !rt.MatchesExpansions ) {
				foundUnplayable = true;
				break;
			}
		}

		if ( resourceFilters != null && resourceFilters.onlyOfTypes != null && foundUnplayable ) {
			errorStr = "resources not available in expansion!";
			return false;
		}

		return base.Check( out errorStr );
	}

	public override GameDefinitionType SelectionType { get { return GameDefinitionType.ResourceType; } }

	public int minimumValue {
		// With a percent set, the floor is that percent of five times the village size, rounded
		// up; percent 0.1 and village size 7 give ceil(3.5) = 4. A percent of 1 or more uses 1 as
		// the base, which gives 1 at exactly 1. Without a percent, the floor is value itself.
		get {
			if ( percent > 0 ) {
				int villageSizeForDissipatingCalculation = Game.I.pipsHandler.VillageSize * 5;
				if ( percent >= 1 ) {
					villageSizeForDissipatingCalculation = 1;
				}
				return Mathf.CeilToInt( percent * villageSizeForDissipatingCalculation );
			}

			return value;
		}
	}
	string ValueString {
		// Shows the percent in two-digit form or the fixed value; percent 0.05 shows 05%. With
		// threat scaling, the number is multiplied by the threat multiplier for level 1 and
		// wrapped in the per_level text. Under VagueSelectionValues, threat-based text becomes all
		// for a percent of 1 or more, or a vague phrase otherwise. The result is always colorized
		// gold.
		get {
			string valueString = string.Empty;

			if ( threatBased ) {
				if ( percent > 0 ) {
					float actualPercentVal = percent * EventSelector.MultiplierForThreat( 1, RelatedEventLogic.eventDefinition );
					valueString = string.Format( "{0:00}%", actualPercentVal * 100f );
				} else {
					valueString = Mathf.RoundToInt( value * EventSelector.MultiplierForThreat( 1, RelatedEventLogic.eventDefinition ) ).ToString();
				}

				valueString = Cat.Localization.LocalizationEngine.GetText( "per_level", valueString );
			} else {
				if ( percent > 0 ) {
					valueString = string.Format( "{0:00}%", percent * 100f );
				} else {
					valueString = value.ToString();
				}
			}

			if ( threatBased && GConfig.I.VagueSelectionValues ) {
				if ( percent >= 1 ) {
					valueString = "all";
				} else {
					valueString = EventEffect.TextForVagueThreat( percent, value );
				}
			}

			valueString = ColorHelper.Colorize( valueString, ColorHelper.GoldenFizz );

			return valueString;
		}
	}
	/// <summary>
	/// Percent mode sums the current stock over the given types and takes the clamped, scaled
	/// percent of it, truncated; fixed mode multiplies value by the multiplier. The result is
	/// raised to the scaled floor and rounded. With no threat, percent 0.2, village size 4 and a
	/// stock total of 30 give 6 from stock against a floor of ceil(0.2*20) = 4, so the result is 6.
	/// </summary>
	public int DefineValue( List<ResourceType> resTypes ) {
		float computedValue;
		float mult = 1.0f;
		if ( threatBased ) {
			// Uses the event's current parametric threat; without threatBased the multiplier stays
			// 1.
			mult = EventSelector.MultiplierForThreat( RelatedEventLogic.eventDefinition.CurrentThreatForParametric, RelatedEventLogic.eventDefinition );
		}

		if ( percent > 0f ) {

			int total = resTypes.Sum( ( ResourceType rt ) => Game.I.resourcesHandler.GetCurrentResourceValueForType( rt ) );
			// Clamp01 caps the scaled percent at 1, so the percent part never exceeds the summed
			// stock.
			float nDissipate = Mathf.Clamp01( percent * mult );
			Debug.Log( $"[SELECT] Percent. Totals: {total} multiplier: {mult} actual percent: {nDissipate}" );

			computedValue = (int) ( nDissipate * total );
		} else {
			Debug.Log( $"[SELECT] Number. Base: {value}, Multiplier: {mult}" );

			computedValue = value * mult;
		}

		// The floor applies in both modes; with no percent it equals value times mult, so a fixed
		// amount comes out unchanged apart from rounding.
		float minims = minimumValue * mult;

		float actualValue = Mathf.Max( computedValue, minims );
		int rounded = Mathf.RoundToInt( actualValue );

		Debug.Log( $"[SELECT] Final selection value: {rounded}" );

		return rounded;
	}
}
