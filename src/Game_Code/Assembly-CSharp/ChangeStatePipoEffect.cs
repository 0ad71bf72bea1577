/*
 * Sets every target pip to the configured creature state, then yields once with null; the effect
 * reports EffectType.NONE.
 */
using System.Collections;
using System.Collections.Generic;

public class ChangeStatePipoEffect : PipoEventEffect {
	
	public CreatureState state;

	public override EffectType EffectType {
		get { return EffectType.NONE; }
	}

	public override IEnumerator Perform( List<Pipo> targets ) {
		foreach ( var target in targets ) {
			target.SetState( state );
		}
		yield return null;
	}
}
