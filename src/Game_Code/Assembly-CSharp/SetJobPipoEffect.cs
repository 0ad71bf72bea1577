/*
 * Assigns one job to every target and adds that job's action value to the running total once per
 * target. The job starts as jobDefinition. With copyFromOther it takes the job of the first
 * selected creature in the parent start sequence that is not a target. When jobDefinitionsOptions
 * has elements, a random pick from it replaces that job.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Serialization;

public class SetJobPipoEffect : PipoEventEffect {

	public JobDefinition jobDefinition;

	public bool copyFromOther;

	[FormerlySerializedAs("jobDefinitions")]
	public JobDefinition[] jobDefinitionsOptions;

	public override string[] TooltipParams {
		get {
			return new string[] { ( jobDefinition != null ? jobDefinition.GetPrettyName( false ) : "???" ) };
		}
	}

	public override EffectType EffectType {
		get { return EffectType.PipMorph; }
	}

	public override IEnumerator Perform( List<Pipo> targets ) {
		if ( copyFromOther ) {
			StartSequenceGeneralAnimation sga = GetComponentInParent<StartSequenceGeneralAnimation>();
			Creature other = null;
			// Takes the first selected creature not among the targets, so the order of
			// selectedCreatures decides which job is copied.
			foreach ( var crea in sga.LatestData.selectedCreatures ) {
				if ( !targets.Contains<Creature>( crea ) ) {
					other = crea;
					break;
				}
			}

			// Let's hope this cast is unnecessary...
			jobDefinition = (other as Pipo).jobDefinition;
		}

		// Let's overwrite, for example, in event 0442 for selling to the zombies, etc
		if ( jobDefinitionsOptions.HasElements() ) {
			// The pick is written back into jobDefinition, so the options array wins over both the
			// fixed and the copied job, and the tooltip then shows the picked job.
			jobDefinition = jobDefinitionsOptions.ChooseOne( true );
		}

		// It should apply to all targets...
		for ( int i = 0; i < targets.Count; i++ ) {
			targets[i].SetJob( jobDefinition );

			// Adds one job action value per target: three targets add it three times.
			TotActionValue += jobDefinition.ActionValue;
		}
		yield break;
	}

	public override float EstimatedActionValue( int nTargets ) {
		// Uses a flat 5 when the job is only known at run time or is unset; otherwise the estimate
		// is the number of targets times the job's action value.
		if ( copyFromOther || jobDefinition == null ) {
			return 5f;
		} else
			return nTargets * jobDefinition.ActionValue;
	}

}
