/// <summary>
/// Changes a building's output depending on whether an event trait belongs to a currently active
/// continuous event. The event trait comes from eventTrait unless the call's parameters carry a
/// target reference, in which case that reference's GED is used. GetOutputResourcesValue turns the
/// match into a result according to effectChoice and inverted. Bonuses become 50% steps when the
/// global bonusesAreMultipliers setting is on.
/// </summary>
public class AffinityEvent_BuildingTrait : BuildingTrait
{
	public EventTrait eventTrait;
	public int bonus = 1;
	public bool onlyForProductionBuildings;
	public AffinityEffectChoice effectChoice;

	EventTrait ActualEventTrait(int[] parameters)
    {
		EventTrait trait = eventTrait;
		if (HasTargetDefRef(parameters))
		{
			// The as-cast yields null when the referenced object is not an EventTrait; TargetName
			// handles that case.
			trait = this.TargetDefRef(parameters).GED as EventTrait;
		}
		return trait;
    }

	public static bool percent { get => GConfig.I.bonusesAreMultipliers;  }

    public override bool ShowCrossOnTarget { get => showCross; }
	public override bool UseSpecialPercentValue { get => percent; }
	public override float ValuePerUnit { get => 0.5f;  }
	public override float CustomShownValue
    {
		get 
		{ 
			if (percent)
				return 1 + (bonus * ValuePerUnit);

			return bonus;

		}
	}
	public override int Value { get => bonus; }
	public override bool VisualizedOnTerrain { get => false; }

	public override bool ChangesOutputValues { get => true; }
	public override int MaxOutputBonusForFeedback { get => bonus; }
	public override int MaxOutputBonusForBalance { get => bonus; }
	

	public override UnityEngine.Sprite Sprite2(int[] pars)
    {
		return ActualEventTrait(pars).SpecificIcon ;
    }
	public override float GetOutputResourcesValue(ResourceType resType, float value, BuildingDefinition buildingDefinition, MapTerrain buildTerrain, out bool matched, int parameter, int[] parameters)
	{
		bool continuousEventMatching = Game.I.eventController.TraitIsInActiveContinuousEvents(ActualEventTrait(parameters));

		matched = continuousEventMatching;

		if(onlyForProductionBuildings)
        {
			matched = matched && buildingDefinition.Family == BuildingFamily.Production;
        }

		// Undefined zeroes the output on a match. When unmatched it falls through and returns
		// value unchanged.
		if (effectChoice == AffinityEffectChoice.Undefined)
		{
			if (matched)
				return 0;
		}

		// inverted affects only FullOrZero. Output is kept when matched and not inverted, or when
		// unmatched and inverted.
		if (effectChoice == AffinityEffectChoice.FullOrZero)
			return matched != inverted ? value : 0;

		if (!matched)
			return value;

		if (effectChoice == AffinityEffectChoice.SingleMalus)
			return value - bonus;

		// bonus 2 gives value * (1 + 2*0.5) = value * 2.
		if (percent)
			return value * (1 + ((float)bonus * ValuePerUnit));

		return value + bonus;
	}

	protected override string TargetName(int[] pars)
    {
		EventTrait actEvT = ActualEventTrait(pars);
		if (actEvT != null)
		{
			return actEvT.GetPrettyName(false);
		}

		Cat.Debug.LogError("Null eventTrait...");
		return "NULL";

	}

	public override string EffectName
	{
		get
		{
			string name = "";
			switch (effectChoice)
			{
				case AffinityEffectChoice.MultiBonus:
				case AffinityEffectChoice.SingleBonus:
					name = "event_powered";
					if (inverted)
						name = "event_inhibited";
					if (percent)
						name += "_mult";
					break;
				case AffinityEffectChoice.SingleMalus:
					name = "event_inhibited";
					break;
				case AffinityEffectChoice.FullOrZero:
					name = "event_needer";
					if (inverted)
						name = "event_hater";
					break;
			}
			return name;
		}
	}
}
