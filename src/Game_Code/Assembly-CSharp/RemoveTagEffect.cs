/*
 * Strips a tag from pips and handles three link kinds: a Self tag is looked up as the trait named
 * tag_ plus tag, while Action and Connection tags are looked up as the label named label_ plus
 * tag. FilterTargets keeps only pips that carry that trait or label link. Perform removes the tag,
 * posting a message per pip for Self tags. TooltipParams shows the pretty name of the trait or
 * label.
 */
using System.Collections;
using System.Collections.Generic;

public class RemoveTagEffect : PipoEventEffect {

	public TagLinkType linkType;
	public string tag;

	public override EffectType EffectType {
		get { return EffectType.TagRemoval; }
	}

	public override List<Pipo> FilterTargets( List<Pipo> targets ) {
		// Builds a new list instead of changing the input; pips without the tag are dropped, so
		// Perform only sees pips that can lose it.
		List<Pipo> filteredTargets = new List<Pipo>();
		foreach ( Pipo target in targets ) {
			LabelDefinition label;
			TraitDefinition trait;
			switch ( linkType ) {
				case TagLinkType.Self:
					// The trait is looked up again for every target inside the loop.
					trait = Game.I.traitsHandler.GetTraitByName( "tag_" + tag );
					if ( target.HasTag( trait ) ) {
						filteredTargets.Add( target );
					}
					break;
				case TagLinkType.Action:
				case TagLinkType.Connection:
					label = LabelsHandler.I.GetLabelDefByName( "label_" + tag );
					if ( target.HasTagLink( label.ID ) ) {
						filteredTargets.Add( target );
					}
					break;
			}
		}
		return filteredTargets;
	}

	public override IEnumerator Perform( List<Pipo> targets ) {
		switch ( linkType ) {
			case TagLinkType.Self:
				for ( int i = 0; i < targets.Count; i++ ) {
					Pipo target = targets[i];
					ShortMessageGUI.AddMessage(
						Cat.Localization.LocalizationEngine.GetText( "msg_tag_remove", tag, target.OwnName( true ) ),
						"tag" );
					// Self removal passes the bare tag string, not the prefixed trait name used
					// when filtering.
					target.RemoveTag( tag );
				}
				break;
			// The Action and Connection branches match: both remove the label link through
			// LabelsHandler.
			case TagLinkType.Action: {
					LabelDefinition role = LabelsHandler.I.GetLabelDefByName( "label_" + tag );
					foreach ( Pipo target in targets ) {
						LabelsHandler.I.RemoveTagLink( target, role );
					}

				}
				break;
			case TagLinkType.Connection: {
					LabelDefinition role = LabelsHandler.I.GetLabelDefByName( "label_" + tag );
					foreach ( Pipo target in targets ) {
						LabelsHandler.I.RemoveTagLink( target, role );
					}
				}
				break;
		}
		yield return null;
	}

	public override string[] TooltipParams {
		get {
			switch ( linkType ) {
				case TagLinkType.Self:
					TraitDefinition trait = Game.I.traitsHandler.GetTraitByName( "tag_" + tag );
					return new string[] { trait.GetPrettyName( false ) };
				case TagLinkType.Action:
				case TagLinkType.Connection:
					LabelDefinition label = LabelsHandler.I.GetLabelDefByName( "label_" + tag );
					return new string[] { label.GetPrettyName( false ) };
			}
			// Reached only for a link type outside the three cases, and gives an empty parameter
			// list.
			return new string[0];
		}
	}

}
