/*
 * Blocks one event trait through the event controller when the effect runs. The blocked trait's
 * display name is the only tooltip parameter.
 */
using System.Collections;
using System.Collections.Generic;
using Cat;

public class BlockEventTraitEventEffect : VoidEventEffect
{
	public EventTrait eventTrait;

	public override string[] TooltipParams
	{
		get
		{
			return new string[]
			{
				this.eventTrait.GetPrettyName(false)
			};
		}
	}

	public override GameDefinitionType SelectionType
	{
		get
		{
			return GameDefinitionType.EventDefinition;
		}
	}

	public override EffectType EffectType
	{
		get
		{
			return EffectType.EventBlock;
		}
	}

	public override IEnumerator Perform(List<VoidGameElement> targets)
	{
		Game.I.eventController.BlockEventTrait(this.eventTrait);
		// Waits one frame after blocking before the coroutine ends.
		yield return null;
		yield break;
	}
}
