/*
 * Adds pips to the village from an event, either by spawning one fresh pip that matches
 * spawnFilters and making it the only target, or by adopting the targets passed in. For each
 * adopted pip it posts an add message, which also unlocks the VIPs mechanic for a VIP outside demo
 * mode. It then picks a home from the sequence's first selected building or a random dwelling, and
 * falls back to settling when no home is found. Finally it shows the pip and registers it with the
 * pips handler.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AddNewlyCreatedPipsEffect : PipoEventEffect {

	public override EffectType EffectType {
		get { return EffectType.PipAdd; }
	}

	public bool spawnNewOne;
	// In this case, select a Pip with this filter, then assume its place.
	public PipSelectionFilters spawnFilters;

	// Let's use them only if possible;
	public bool useSelectedBuilding = true;

	public override IEnumerator Perform( List<Pipo> targets ) {
		// The first target's position is read before the list may be cleared, so a spawned pip
		// appears where that target stood; targets must hold at least one element.
		Vector3 targetPos = targets[0].transform.position;

		StartSequenceGeneralAnimation startSequenceGeneral = GetComponent<StartSequenceGeneralAnimation>();

		if ( spawnNewOne ) {
			Pipo newP = Game.I.pipsHandler.SpawnNewPip( spawnFilters );
			// The pip stays hidden until it has a home or is settling.
			newP.Hide();
			// Replaces whatever was passed in, so the loop below handles only the spawned pip.
			targets.Clear();
			targets.Add( newP );
		}

		for (int i = 0; i < targets.Count; i++) {
			Pipo adoptedPip = targets[i];

			// Messages
			GameElementDefinition msgDef = null;
			if ( adoptedPip.IsVip ) {
				msgDef = adoptedPip.VipDefinition;

				if ( !GConfig.I.demoEnabled )
					MechanicsHandler.I.Unlock( "VIPs" );
			} else {
				msgDef = adoptedPip.jobDefinition;
			}

			Game.I.ActionsUi.vipsDict.SetDataAvailable();
			ShortMessageGUI.AddMessage( Cat.Localization.LocalizationEngine.GetText( "msg_pip_add", adoptedPip.OwnName( true ) ), msgDef );

			// ACtual "adding" process
			if ( spawnNewOne ) {
				adoptedPip.TeleportPos( targetPos );
			}

			// Selecting the lodging
			BuildingDwelling lodging = null;

			if ( useSelectedBuilding && startSequenceGeneral.LatestData.selectedBuildings.HasElements() ) {
				// If the first selected building is not a dwelling, the as cast gives null, and
				// the pip is then set as settling rather than given a random dwelling.
				lodging = startSequenceGeneral.LatestData.selectedBuildings[0] as BuildingDwelling;
			} else {
				lodging = Game.I.buildingsHandler.GetRandomPipDwelling( true, null, true, adoptedPip );
			}

			if ( lodging != null ) {
				lodging.SetAsHomeFor( adoptedPip );
			} else {
				adoptedPip.SetAsSettling();
			}

			adoptedPip.Show();

			// Each adopted pip's action value adds to this effect's running total.
			TotActionValue += adoptedPip.ActionValue;

			Game.I.pipsHandler.Add( adoptedPip );
		}
		yield break;
	}

	public override bool Check( out string errorStr ) {
		errorStr = "";
		return true;
	}

	public override string[] TooltipParams {
		get {
			if ( !spawnNewOne ) {
				return new string[] { ssga.GetComponent<PipoEventSelector>().pipSelectionFilters.GetPrettyName() };
			}
			return new string[] { spawnFilters.GetPrettyName() };
		}
	}
}
