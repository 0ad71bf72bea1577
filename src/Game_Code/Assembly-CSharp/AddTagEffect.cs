using Cat.Localization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AddTagEffect : PipoEventEffect {

	// Tag assignments that may concern tag links
	public TagLinkType linkType;

	public TagAssignment[] TagAssignments;

	public LabelDefinition[] ConnectionAssignments;

	public override EffectType EffectType {
		get { return EffectType.TagAdd; }
	}

	public override string Key {
		get {
			if ( ConnectionAssignments.HasElements() ) {
				string connString = linkType.ToString().ToLower();
				return "event_effect_TagLink_" + connString;
			}
			return "event_effect_Tag";
		}
	}

	public override List<Pipo> FilterTargets( List<Pipo> targets ) {
		// Useless override, but who knows..
		return targets;
	}

	public override IEnumerator Perform( List<Pipo> targets ) {
		List<Creature> creatures = _relatedEventLogic.SSGA.LatestData.selectedCreatures;

		yield return AssignTags( creatures, targets.CastList<Pipo, GameWorldElement>(), TagAssignments, false );

		yield return AssignConnections( creatures, targets.CastList<Pipo, GameWorldElement>(), ConnectionAssignments, false );
	}

	public override string[] TooltipParams {
		get {
			if ( ConnectionAssignments.Length > 0 ) {
				return new string[] { ConnectionAssignments[0].GetPrettyName( false ) };
			}
			return new string[] { TagAssignments[0].GetPrettyName_Default() };
		}
	}

	public const float TAGGING_REALIZATION_TIME = 1f;

	public static IEnumerator AssignConnections<T>( List<T> creatures, List<GameWorldElement> targets, LabelDefinition[] connections, bool tagLinkInverted ) where T : Creature {

		foreach ( var labelDef in connections ) {

			Game.I.instructionsHandler.UnlockHint( "Pip_Connections", false );

			labelDef.SetUnlocked( false );
			labelDef.SetEncountered();

			//	Let's make it so that events with Labels (connections) have a higher chance of grabbing a creature that's NOT a target. For example in Student/Teacher encounters.
			//	See Alien Trainee | Alien Teacher ||| Math Geniuses | In the end is love
			//         (Labels may introduce issues in exceptionally sparse event encounters)
			T sharedOther = creatures.FirstOrDefault( ( T cr ) => !targets.Contains( cr ) );

			foreach ( var target in targets ) {

				// Other creature, not me, used in relationships
				T normalOther = default(T);

				// Use the "spare" sharedOther, if it exists. Otherwise use the other creature that's not this target.
				foreach ( T c in creatures ) {
					if ( c != target ) {
						normalOther = c;
						break;
					}
				}
				T reusableCreature = sharedOther != null ? sharedOther : normalOther;
				if ( reusableCreature == null )
					continue;

				// Handle situation in which Other creature already has the requested connection (should never happen after fix in "EventEffect_TAG" but, whatever...)
				var existingTagLink = reusableCreature.CurrentTagLinks.FirstOrDefault( ( TagLink tl ) => tl.Other == target );

				if ( existingTagLink.Exists ) {

					// Between target and other THERE ALREADY IS a tag link!

					if ( existingTagLink.labelDef == labelDef ) {
						// With the same name... Happens a lot with Hammershield
						Debug.Log( "We already have this same connection between " + target.name + " and " + reusableCreature.name );
						continue;
					}

					// Remove taglink of different fname.. 
					Debug.LogWarning( "We already have an existing connection between " + target.name + " and " + reusableCreature.name );

					// Remove Tag Link
					MonoSingleton<LabelsHandler>.I.RemoveTagLink( target as Pipo, existingTagLink.labelDef );

					if ( !TConfig.I.SuperFastPassTurn_RemoveWaits ) {
						yield return new WaitForSeconds( TAGGING_REALIZATION_TIME );
					}
				}

				// One link

				bool targetIsTarget = !tagLinkInverted;
				TagLink targetToOther = new TagLink() {
					labelId = labelDef.ID,
					otherDef = GameDefinitionType.PipDefinition,
					otherId = ( reusableCreature as Pipo ).GetUID(),
					isTarget = targetIsTarget
				};

				( target as Creature ).AddTagLink( targetToOther, targetIsTarget );

				if ( !TConfig.I.SuperFastPassTurn_RemoveWaits )
					yield return new WaitForSeconds( TAGGING_REALIZATION_TIME );

				// .. and symmetrically reverse-relationship.

				TagLink otherToTarget = new TagLink() {
					labelId = labelDef.ID,
					otherDef = GameDefinitionType.PipDefinition,
					otherId = ( target as Pipo ).GetUID(),
					isTarget = !targetIsTarget
				};

				reusableCreature.AddTagLink( otherToTarget, !targetIsTarget );

				if ( !TConfig.I.SuperFastPassTurn_RemoveWaits )
					yield return new WaitForSeconds( TAGGING_REALIZATION_TIME );

				if ( labelDef.Hidden )
					continue;

				string strTarg = targetIsTarget ? reusableCreature.OwnName( true ) : ( target as Pipo ).OwnName( true );
				string strOth = targetIsTarget ? ( target as Pipo ).OwnName( true ) : reusableCreature.OwnName( true );

				string prettname = labelDef.GetPrettyName( true );
				ShortMessageGUI.AddMessage(
					LocalizationEngine.GetText( $"msg_target_taglink_{labelDef.TagLinkType}", prettname, strTarg, strOth ),
					"connection",
					target as Pipo );

			}
		}
	}

	public static IEnumerator AssignTags<T>( List<T> creatures, List<GameWorldElement> targets, TagAssignment[] tagAssignments, bool tagLinkInverted ) {

		foreach ( var assignment in tagAssignments ) {

			Game.I.instructionsHandler.UnlockHint( "Pip_Labels", false );

			LabelDefinition relatedLabel = null;

			TagAssignment actualTagAssignment = assignment;

			if ( assignment.Trait is LabelTraitDefinition labelTrait ) {
				relatedLabel = labelTrait.LabelDef;
				actualTagAssignment = relatedLabel.TagAssignment;
			}

			// New (Feb2020): this is done at a single moment for all the creatures we're applying the label for.
			// Bubbly|Glowy|Spotty|...|Dritty: they all have the default label of Angry.
			// > we want them all to have the same value of Angry! I.e. ( DarkRed, Rosy, Pale )
			var option = actualTagAssignment.OptionsSubset?.ChooseOne( true );
			var option2 = actualTagAssignment.OptionsSubset2?.ChooseOne( true );

			if ( tagLinkInverted ) {
				// The New (?) way...
				// the "else" targets applying the tag.
				for ( int iCreature = 0; iCreature < creatures.Count; iCreature++ ) {
					var crea = creatures[iCreature];
					if ( crea is Worker && !targets.Contains( (GameWorldElement)(object)crea as Creature ) ) {
						(crea as IGameplayElement).AddTag( (TraitDefinition)actualTagAssignment.Trait, actualTagAssignment.Level, option, option2, relatedLabel );

						if ( !TConfig.I.SuperFastPassTurn_RemoveWaits ) {
							yield return new WaitForSeconds( TAGGING_REALIZATION_TIME );
						}
					}
				}

			} else {
				// The old way...
				// Originally: AddTagEffect is target-based.
				for ( int iCreature = 0; iCreature < targets.Count; iCreature++ ) {

					var target = targets[iCreature];

					if ( target is Worker ) {

						(target as IGameplayElement).AddTag( (TraitDefinition)actualTagAssignment.Trait, actualTagAssignment.Level, option, option2, relatedLabel );

						if ( !TConfig.I.SuperFastPassTurn_RemoveWaits ) {
							yield return new WaitForSeconds( TAGGING_REALIZATION_TIME );
						}
					}
				}
			}
			relatedLabel = null;
		}
	}
}
