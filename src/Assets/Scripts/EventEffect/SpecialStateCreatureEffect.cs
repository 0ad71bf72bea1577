/*
 * Creature effects that act on a special state. SpecialStateCreatureEffect's mode chooses the
 * effect type, the localization key, the target filter and the action in Perform. Apply adds the
 * state to creatures that can take it. Plus and Minus move the remaining turns of creatures that
 * already have the state. WanderCreatureEffect has no effect type, and its Perform throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cat;
using UnityEngine;

public class SpecialStateCreatureEffect : CreatureEventEffect
{
	public CreatureSpecialStateDefinition cssDefinition;
	public SpecialStateCreatureEffect.Mode mode;
	public int turns;

	public override string[] TooltipParams
	{
		get => new string[]
		{
			this.cssDefinition.GetPrettyName(false),
			this.cssDefinition.DefaultTurnsDuration.ToString(),
			this.turns.ToString()
		};
	}

	public override EffectType EffectType
	{
		get
		{
			SpecialStateCreatureEffect.Mode mode = this.mode;
			if (mode == SpecialStateCreatureEffect.Mode.Apply)
			{
				return EffectType.CreatureSS;
			}
			if (mode == SpecialStateCreatureEffect.Mode.Plus)
			{
				return EffectType.PipSSPlus;
			}
			if (mode != SpecialStateCreatureEffect.Mode.Minus)
			{
				throw new ArgumentOutOfRangeException();
			}
			return EffectType.PipSSMinus;
		}
	}

	public override string Key
	{
		get
		{
			if (this.mode != SpecialStateCreatureEffect.Mode.Apply)
			{
				// Plus and Minus use a key built from the type name and the mode, such as
				// "event_effect_SpecialStateCreatureEffect_Plus".
				return "event_effect_" + base.GetType().Name + "_" + this.mode.ToString();
			}
			string text = base.Key ?? "";
			if (this.cssDefinition.lastsForever)
			{
				return text;
			}
			// Apply keys for states that end get "_duration" added, matching the turn count in
			// TooltipParams.
			return text + "_duration";
		}
	}

	public override List<Creature> FilterTargets(List<Creature> targets)
	{
		SpecialStateCreatureEffect.Mode mode = this.mode;
		if (mode != SpecialStateCreatureEffect.Mode.Apply)
		{
			if (mode == SpecialStateCreatureEffect.Mode.Plus || mode == SpecialStateCreatureEffect.Mode.Minus)
			{
				return ListUtilities.LWhere<Creature>(targets, (Creature creature) => creature.HasSpecialState(this.cssDefinition));
			}
			throw new ArgumentOutOfRangeException();
		}
		else
		{
			return ListUtilities.LWhere<Creature>(targets, (Creature creature) => creature.CanAddSpecialState(this.cssDefinition));
		}
	}

	public override IEnumerator Perform(List<Creature> targets)
	{
		switch (this.mode)
		{
			case SpecialStateCreatureEffect.Mode.Apply:
				for (int i = 0; i < targets.Count; i++)
				{
					targets[i].AddSpecialState(this.cssDefinition, -1, false, true, false);
					// Each creature given the state adds the state's ActionValue to the static
					// total.
					EventEffect.TotActionValue += this.cssDefinition.ActionValue;
				}
				break;
			case SpecialStateCreatureEffect.Mode.Plus:
				for (int j = 0; j < targets.Count; j++)
				{
					targets[j].ShiftSpecialState(this.cssDefinition, this.turns);
				}
				break;
			case SpecialStateCreatureEffect.Mode.Minus:
				for (int k = 0; k < targets.Count; k++)
				{
					// Minus shifts by the negative turn count, so 2 turns moves the state back by
					// 2.
					targets[k].ShiftSpecialState(this.cssDefinition, -this.turns);
				}
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
		yield break;
	}

	public override float EstimatedActionValue(int nTargets)
	{
		// For example, 3 targets with an ActionValue of 2.5 give 7.5, the same sum Apply adds
		// during Perform.
		return (float)nTargets * this.cssDefinition.ActionValue;
	}

	public enum Mode
	{
		Apply,
		Plus,
		Minus
	}
}

public class WanderCreatureEffect : CreatureEventEffect
{
	public override EffectType EffectType
	{
		get
		{
			return EffectType.NONE;
		}
	}

	public override IEnumerator Perform(List<Creature> targets)
	{
		// Perform is an iterator, so the exception is thrown when the coroutine is first advanced,
		// not when Perform is called.
		throw new Exception("DEPRECATED EFFECT " + base.GetType().Name);
	}
}
