/*
 * Forces the configured sprite onto every target through ForceSprite, then yields once with null;
 * reports EffectType.NONE.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ForceSpritePipoEffect : PipoEventEffect {
	
	public Sprite sprite;

	public override EffectType EffectType {
		get { return EffectType.NONE; }
	}

	public override IEnumerator Perform( List<Pipo> targets ) {
		foreach ( var target in targets ) {
			target.ForceSprite( sprite );
		}
		yield return null;
	}
}
