/*
 * Gives each target's working building extra actions: targets are narrowed to pips whose working
 * building has more than one action turn left, then Perform yields one TryBonusAction per bonus
 * turn, in order.
 */
using System.Collections;
using System.Collections.Generic;

public class BonusTurnsPipoEffect : PipoEventEffect {

	public int turns;

	public override List<Pipo> FilterTargets( List<Pipo> targets ) {
		return targets.LWhere( ( Pipo c ) => {
			// A building with exactly one turn left is dropped: ActionTurnsLeft 1 fails, 2 passes.
			return c.HasWorkingBuilding() && c.WorkingBuilding.ActionTurnsLeft > 1;
		} );
	}

	public override string[] TooltipParams {
		get { return new string[] { turns.ToString() }; }
	}

	public override bool HasValue {
		get { return true; }
	}

	public override int EffectValue {
		get { return turns; }
	}

	public override EffectType EffectType {
		get { return EffectType.BonusTurn; }
	}

	public override IEnumerator Perform( List<Pipo> targets ) {
		foreach ( var target in targets ) {
			for ( int iTurn = 0; iTurn < turns; iTurn++ )
				yield return target.WorkingBuilding.TryBonusAction();
		}
	}
}
