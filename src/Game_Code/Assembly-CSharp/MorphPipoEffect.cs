/*
 * Morphs every target into morphDefinition; keepForever passes a turn count of 0 to SetMorphed,
 * otherwise the configured turns are passed.
 */
using System.Collections;
using System.Collections.Generic;

public class MorphPipoEffect : PipoEventEffect {

	public bool keepForever;
	public int turns;
	public MorphDefinition morphDefinition;

	public override EffectType EffectType {
		get { return EffectType.PipMorph; }
	}

	public override IEnumerator Perform( List<Pipo> targets ) {
		foreach ( var target in targets ) {
			target.SetMorphed( morphDefinition, keepForever ? 0 : turns );
		}
		yield return null;
	}
}
