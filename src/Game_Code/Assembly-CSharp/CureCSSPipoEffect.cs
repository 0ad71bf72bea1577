using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat.Localization;

public class CureCSSPipoEffect : PipoEventEffect {

	// IMPORTANT! Very poorly handled! What if Target has multiple CSS? What if Target has none of that category?!
	// I can select which [alignment].
	public Alignment anySS;

	// ... or which status.ID! You should really pick one.
	public CreatureSpecialStateDefinition curedCSSDef;

	public override EffectType EffectType {
		get { return EffectType.PipSSCure; }
	}

	public override string[] TooltipParams {
		get { return new string[] { ( curedCSSDef != null ? curedCSSDef.GetPrettyName( false ) : anySS.ToString() ) }; }
	}

	public override List<Pipo> FilterTargets( List<Pipo> targets ) {
		if ( anySS != Alignment.Neutral ) {
			return targets;
		} else
			return targets.LWhere( ( Pipo c ) => !c.CannotBeCuredFrom( curedCSSDef ) );
	}

	public override bool TestAddConstraints() {
		var cssDef = curedCSSDef;
		if ( anySS != Alignment.Neutral ) {
			cssDef = DefinitionsHelper.GetAllDefinitions<CreatureSpecialStateDefinition>( GameDefinitionType.CSSDefinition ).First( ( CreatureSpecialStateDefinition x ) => x.alignment == anySS );
		}

		Pipo randomGeneric = Game.I.pipsHandler.GetAllAliveAdultPips().ChooseOne( false );
		randomGeneric.AddSpecialState( cssDef );

		return true;
	}

	public override IEnumerator Perform( List<Pipo> targets ) {
		for (int i = 0; i < targets.Count; i++) {
			var target = targets[i];

			if ( anySS != Alignment.Neutral ) {
				// Handle Neutral clearance or anyAlignment clearance
				foreach (var state in target.specialStates) {
					if ( state.cssDef.alignment == anySS && !state.cssDef.Incurable) {
						curedCSSDef = state.cssDef;
						target.ClearSpecialStates( false, anySS );
						break;
					}
				}

				continue;
			}

			if (target.HasSpecialState(curedCSSDef)) {
				target.ClearSpecialState( curedCSSDef, true );
			}
		}

		yield break;
	}
}
