/*
 * Adds dynamic traits to targets. AddElderTraitEventEffect adds a fixed trait and parameters for a
 * set number of turns to elder-type elements. The generic AddGameTraitEventEffect asks its
 * TagAssignment for a trait for each target and adds it to any IGameplayElement type.
 */
using System.Collections;
using System.Collections.Generic;
using Cat;

public class AddElderTraitEventEffect : EventEffect<VoidGameElement>
{
	/// <summary>
	/// Builds a new ParameterizedTrait on every read, so each target gets its own instance and the
	/// tooltip builds another one.
	/// </summary>
	private ParameterizedTrait pTrait
	{
		get
		{
			return new ParameterizedTrait(this.trait, this.parameters);
		}
	}

	public override GameDefinitionType SelectionType
	{
		get
		{
			return GameDefinitionType.ElderDefinition;
		}
	}

	public override EffectType EffectType
	{
		get
		{
			return EffectType.TraitAdd;
		}
	}

	public override IEnumerator Perform( List<VoidGameElement> targets)
	{
		foreach (VoidGameElement g in targets)
		{
			((IGameplayElement)g).AddDynamicTrait(this.pTrait, this.duration);
		}
		// Waits one frame before the coroutine ends.
		yield return null;
		yield break;
	}

	public override string[] TooltipParams
	{
		get
		{
			return new string[]
			{
				this.pTrait.GetPrettyName(false)
			};
		}
	}

	public TraitDefinition trait;
	public int[] parameters;
	public int duration;
}

public abstract class AddGameTraitEventEffect<T> : EventEffect<T>, ITagAssignmentEffect where T : IGameplayElement
{
	public override EffectType EffectType
	{
		get
		{
			return EffectType.TraitAdd;
		}
	}

	/// <summary>
	/// The trait is selected again for each target, so targets can get different parameters.
	/// SpecificAssignedTrait ends up holding the last target's trait. Nothing is added when the
	/// assignment has no trait.
	/// </summary>
	public override IEnumerator Perform(List<T> targets)
	{
		foreach (T target in targets)
		{
			if (this.TagAssignment.Trait != null)
			{
				this.SpecificAssignedTrait = this.TagAssignment.SelectAndGetParameterizedTrait();
				target.AddDynamicTrait(this.SpecificAssignedTrait, this.duration);
			}
		}
		yield break;
	}

	public override string[] TooltipParams
	{
		get
		{
			// An assignment with no trait yields an empty parameter array, not a null name.
			if (this.TagAssignment.Trait == null) return new string[0];
			string arg0 = (this.SpecificAssignedTrait != null) ? this.SpecificAssignedTrait.GetPrettyName(false) : this.TagAssignment.GetPrettyName_Default();
			return new string[]
			{
				arg0
			};
		}
	}

	public void Assign(TagAssignment tag)
	{
		this.TagAssignment = tag;
	}

	public int duration;

	public TagAssignment TagAssignment;
}
