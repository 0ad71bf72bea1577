using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DissipateResourcesAtPipoEffect : ResourceAtPipoEffect {

	public override EffectType EffectType {
		get { return EffectType.ResourceRemove; }
	}

	// Scenario: Check, then ApplyResources (dissipates), then ResponseEffects. Nothing to do with costs. Only chosen ResTypes have costs.
	//			 so: need to carry the info about the previous check.
	public bool AllowEvenIfNoResourcesAreThere;


	public override bool Check( out string errorStr ) {

		if ( AllowEvenIfNoResourcesAreThere && !FORCE_PASS_CHECK ) {
			errorStr = string.Empty;
			return true;
		}

		int valueThreshold = percent > 0 ? minimumValue : value;
		return resourceFilters.CheckEnough( out errorStr, valueThreshold );
	}

	public override bool TestAddConstraints() {
		List<ResourceType> availableTypes = resourceFilters.ApplyFilters( Game.I.resourcesHandler.GetAllResourceTypes() );
		for ( int i = 0; i < availableTypes.Count; i++ ) {
			ResourceType rType = availableTypes[i];
			Game.I.resourcesHandler.AddCheatResource( new Resource( rType, 30 ) );
		}

		return base.TestAddConstraints();
	}

	protected override void GenerateAvailableResTypes() {
		_AvailableResTypes = resourceFilters.GetFromAll();

		// We only want to dissipate GOODS (or Food) from this. Filter!
		_AvailableResTypes = _AvailableResTypes.LWhere( ( ResourceType x ) => x.IsGoods() );
	}

	protected override void GenerateActualChosenResources() {
		_ActualChosenResources = new List<ResourceType>();
		_ActualChosenResources.AddRange( AvailableResTypes );
	}

	public override IEnumerator Perform( List<GameElement> targets ) {
		if ( !Game.I.resourcesPoolGui.IsPhase( HidingMenuHandler.HidingMenuPhase.SHOWN ) ) {
			Game.I.resourcesPoolGui.SetPhaseShown( false );
			yield return new WaitForSeconds( 1f );
		}

		List<ResourceType> choices = AvailableResTypes;

		value = DefineValue( choices );

		for ( int i = 0; i < targets.Count; i++ ) {
			GameElement target = targets[i];

			Transform actualTransform = target.transform;

			if ( target is Pipo ) {
				// Exhaust the food from the first slot at least. Happiness/Faith shouldn't be dissipatable...
				actualTransform = ( target as Pipo ).transportedResourcesSRS[0].transform;
			}

			yield return Game.I.floatingManager.DissipateResourcesToTargetCO( choices, value, actualTransform );

			// Limitation (we can only show one floating animation)
			break;

		}

		tmp_NValue = value;
		EventController.RegisterNValue( tmp_NValue );
	}

	public override void ComputeActionValue( List<GameElement> targets ) {
		float avAdd = 0f;
		for ( int i = 0; i < AvailableResTypes.Count; i++ ) {
			ResourceType rt = AvailableResTypes[i];
			avAdd += MonoSingleton<BalanceHelper>.I.ActionValueOf( new Resource( rt, tmp_NValue ) );
		}
		TotActionValue = -avAdd / AvailableResTypes.Count;
	}

	public override float EstimatedActionValue( int nTargets ) {
		TotActionValue = 0f;
		ComputeActionValue( null );
		return TotActionValue;
	}

	public static bool FORCE_PASS_CHECK = false;
}
