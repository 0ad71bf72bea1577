/*
 * Switches every target to classDefinition, clears it to its current hat and pulls it out of its
 * working building, in that order; the tooltip shows the class name, or ??? when none is set.
 */
using System.Collections;
using System.Collections.Generic;

public class SetClassPipoEffect : PipoEventEffect {

	public ClassDefinition classDefinition;

	public override EffectType EffectType {
		get { return EffectType.PipMorph; }
	}

	public override string[] TooltipParams {
		get {
			return new string[] { ( classDefinition != null ? classDefinition.GetPrettyName( false ) : "???" ) };
		}
	}

	public override IEnumerator Perform( List<Pipo> targets ) {
		for ( int i = 0; i < targets.Count; i++ ) {
			Pipo target = targets[i];

			target.SetClass( classDefinition );
			target.ClearToCurrentHat();
			target.RemoveFromCurrentWorkingBuilding();
		}
		yield break;
	}
}
