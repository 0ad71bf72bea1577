/*
 * Changes a building's output according to the current raw value of one scale, read from the
 * scales handler. scaleMultiplier is the threshold: the condition holds when the scale is at least
 * that value, or at most that value when inverted. effectChoice then keeps, zeroes, raises or
 * lowers the output. MultiBonus grants one bonus per whole multiple of the threshold. Percent mode
 * follows the global bonusesAreMultipliers setting, with each bonus point worth ValuePerUnit
 * (0.5).
 */
using UnityEngine;

public class AffinityScale_BuildingTrait : BuildingTrait
{
	public ScaleDefinition targetScale;
	public int scaleMultiplier = 1;
	public int bonus = 1;
	public AffinityEffectChoice effectChoice;

	public static bool percent { get => GConfig.I.bonusesAreMultipliers; }

	public override int Value { get => bonus; }
	public override int SecondaryValue { get => scaleMultiplier; }
    public override bool SecondaryIsRequirement { get => true; }
    public override bool Multiplies { get => effectChoice == AffinityEffectChoice.MultiBonus; }

	public override bool ChangesOutputValues { get => true; }
	public override int MaxOutputBonusForFeedback { get => bonus; }
	public override int MaxOutputBonusForBalance { get => bonus; }
	public override bool VisualizedOnTerrain { get => false; }
	public override bool UseSpecialPercentValue { get => percent; }
	public override float ValuePerUnit { get => 0.5f; }
	public override float CustomShownValue
    {
		get 
		{ 
			if (percent)
				return 1 + (bonus * ValuePerUnit);

			return bonus;

		}
	}

	public override float GetOutputResourcesValue(ResourceType resType, float value, BuildingDefinition buildingDefinition, MapTerrain buildTerrain, out bool matched, int parameter, int[] parameters)
    {
		int actValue = Game.I.scalesHandler.GetRawValue(targetScale, true, true);

		bool everyNeighborIsMactching = false;

		everyNeighborIsMactching = actValue >= scaleMultiplier;

		// Inversion swaps the comparison rather than negating it, so a scale exactly equal to
		// scaleMultiplier matches both ways.
		if (inverted)
			everyNeighborIsMactching = actValue <= scaleMultiplier;

		float newValue = 0;
		switch (effectChoice)
		{
			case AffinityEffectChoice.FullOrZero:
				if (everyNeighborIsMactching)
					newValue = value;
				else
					newValue = 0;

				break;
			case AffinityEffectChoice.SingleBonus:
				if (everyNeighborIsMactching)
					newValue = percent ? value * (1 + bonus * ValuePerUnit) : value + bonus;
                else
					newValue = value;
				break;
			case AffinityEffectChoice.SingleMalus:
				if (everyNeighborIsMactching)
					newValue = Mathf.Max(0, value - bonus);
				else
					newValue = value;
				break;
			case AffinityEffectChoice.MultiBonus:
				// Integer division counts whole multiples: scale 7 with multiplier 3 gives 2, so
				// bonus 1 adds 2 to the output. Negative quotients are raised to 0.
				int numberOfBonuses = actValue / scaleMultiplier;
				numberOfBonuses = Mathf.Max(0, numberOfBonuses);
				if (everyNeighborIsMactching)
					//this should never be negative....
					newValue = Mathf.Max(0, value + bonus * numberOfBonuses);
				else
					newValue = value;
				break;
		}

		matched = everyNeighborIsMactching;
		return newValue;

	}

	protected override string TargetName(int[] pars)
	{
		bool showPlus = scaleMultiplier > 0;
		return targetScale.GetValuedPrettyName(showPlus);
	}
	public override string EffectName
	{
		get
		{
			string name = "";
			switch (effectChoice)
			{
				case AffinityEffectChoice.MultiBonus:
					name = "powered";
					// A negative bonus is named as inhibiting, just like an inverted trait.
					if (inverted || bonus < 0)
						name = "multiinhibited";
					break;
				case AffinityEffectChoice.SingleBonus:
					name = "powered";
					if (inverted || (bonus < 0))
						name = "inhibited";
					break;
				case AffinityEffectChoice.SingleMalus:
					name = "inhibited";
					break;
				case AffinityEffectChoice.FullOrZero:
					name = "needer";
					if (inverted)
					{
						if (scaleMultiplier > 0)
							name = "hater";
					}
					break;
			}
			if (percent)
				name += "_mult";
			return "scale_" + name;
		}
	}

	public override string[] GetCustomLocParameters(int[] pars)
	{
		// The threshold is shown without its sign, and TargetName adds a plus sign only for
		// positive thresholds.
		return new string[] { Mathf.Abs(scaleMultiplier).ToString() };
	}

    public override bool ShowCrossOnTarget { get => showCross; }

	public bool IsType_RequiresAll()
	{
		return effectChoice == AffinityEffectChoice.FullOrZero;
	}

	public bool IsType_BonusOne()
	{
		return effectChoice == AffinityEffectChoice.SingleBonus;
	}
	public bool IsType_BonusEach()
	{
		return effectChoice == AffinityEffectChoice.MultiBonus;
	}

	public bool IsType_MalusOne()
	{
		return effectChoice == AffinityEffectChoice.SingleMalus;
	}
}
