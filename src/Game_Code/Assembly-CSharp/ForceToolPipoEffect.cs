/*
 * Forces the tool of jobDefinition onto every target, passing keepForever straight to SetToolFor,
 * then yields once with null; reports EffectType.NONE.
 */
using System.Collections;
using System.Collections.Generic;

public class ForceToolPipoEffect : PipoEventEffect {

	public override EffectType EffectType {
		get { return EffectType.NONE; }
	}

	public JobDefinition jobDefinition;

	public bool keepForever;

	public override IEnumerator Perform( List<Pipo> targets ) {
		foreach (var target in targets) {
			target.SetToolFor( jobDefinition, keepForever );
		}
		yield return null;
	}
}
