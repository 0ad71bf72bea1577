/*
 * Brings every target back through Resurrect and reports itself as a pip-adding effect, yielding
 * once with null afterwards.
 */
using System.Collections;
using System.Collections.Generic;

public class ResurrectPipoEffect : PipoEventEffect {
	public override EffectType EffectType {
		get { return EffectType.PipAdd; }
	}

	public override IEnumerator Perform( List<Pipo> targets ) {
		foreach ( Pipo target in targets ) {
			target.Resurrect();
		}
		yield return null;
	}
}
