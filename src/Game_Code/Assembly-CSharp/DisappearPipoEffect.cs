/*
 * Removes each target from play: with RemoveCompletely set it calls FinalDestroy and skips
 * Disappear, otherwise it only calls Disappear.
 */
using System.Collections;
using System.Collections.Generic;

public class DisappearPipoEffect : PipoEventEffect {

	public bool RemoveCompletely = false;

	public override EffectType EffectType {
		get { return EffectType.PipExile; }
	}

	public override IEnumerator Perform( List<Pipo> targets ) {
		foreach ( var target in targets ) {
			if (RemoveCompletely) {
				target.FinalDestroy();
				continue;
			}

			target.Disappear();
		}
		yield break;
	}
}
