/*
 * Kills every target through Pipo.Kill with the configured flags, and subtracts each victim's
 * action value from the effect's running total.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KillPipoEffect : PipoEventEffect {

	public override EffectType EffectType {
		get { return EffectType.PipDeath; }
	}

	public bool bloody;
	public bool withCorpse = true;
	public bool withSpirit = true;
	public string specialDeath = "";

	public bool falling;

	public override IEnumerator Perform( List<Pipo> targets ) {
		for ( int i = 0; i < targets.Count; i++ ) {
			Pipo target = targets[i];

			// Needs an EventLogic on this object or a parent, whose event name is passed as the
			// cause; the death goes out as a death_event notification.
			target.Kill( bloody, NotificationType.death_event, withCorpse, withSpirit, DeathType.Death, null, specialDeath, GetComponentInParent<EventLogic>().eventDefinition.GetPrettyName( true ), null, falling );

			TotActionValue += -target.ActionValue;
		}
		yield return null;
	}

	/// <summary>
	/// The estimate scales linearly with the number of targets: three targets give three times
	/// BalanceHelper.PipAV.
	/// </summary>
	public override float EstimatedActionValue( int nTargets ) {
		return nTargets * BalanceHelper.PipAV;
	}
}
