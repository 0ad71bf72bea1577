/*
 * Lists an event's constraints in an InfoContainerUI and counts the rows in NConstraints. It shows
 * a base minimum-pips row first, then the constraint components of the loaded EventLogic prefab.
 * When no pip constraint appears among them, it adds a row derived from the pip selector's
 * filters.
 */
using UnityEngine;

public class EventConstraintsUI : GameUIElement {
	
	private InfoContainerUI infoUI;
	
	/// <summary>
	/// Number of rows added by the last SetConstraints call; it is reset at the start of each call.
	/// </summary>
	public int NConstraints;
	
	public void SetConstraints(EventDefinition eventDef) {
		NConstraints = 0;
		
		if (infoUI == null) {
			infoUI = GetComponent<InfoContainerUI>();
		}
        
        EventLogic eLogic = EventController.LoadEventLogicPrefab(eventDef);
		EventConstraint[] constraints = eLogic.GetComponentsInChildren<EventConstraint>();

		infoUI.SetTitle("constraint", "info_event_constraint");

		// Only requirements of five or more pips get the base row.
		if (eventDef.requiredMinPips >= 5) {
			infoUI.AddItemWPrefix(SpritesHandler.Instance.GetGeneralIcon("pip_adult"), new LocKey("constraint_base_minpips", eventDef.requiredMinPips.ToString()));
			NConstraints++;
		}

		// show event constraints before pip selector constraints, since event constraints have preconditions for showing the pip selector constraints
		bool hasPipConstraint = false;
		for (int i = 0; i < constraints.Length; i++) {
			string text = constraints[i].Text;
			
			// Constraints flagged to skip the agepedia, or with no text, add no row and do not
			// count as a pip constraint.
			if(constraints[i].SkipAgepedia || text.IsNullOrEmpty()) { continue; }
			
			if (constraints[i] is HasPipsEventConstraint) {
				hasPipConstraint = true;
			}
			
			infoUI.AddItemWPrefix(constraints[i].Sprite, LocKey.RAW(constraints[i].Text), LocKey.RAW(constraints[i].TooltipText));
			NConstraints++;
		}

		// no prebuilt constraints for pips, get from pip selector
		if (!hasPipConstraint) {
			// This reads the selector from the definition's EventLogicPrefab directly rather than
			// from the prefab loaded above.
			EventSelector selector = eventDef.EventLogicPrefab.GetComponent<EventSelector>();
            
			if (selector != null) {
				if (selector is PipoEventSelector pipSel) {
					string txt = HasPipsEventConstraint.PipConstraintText(1, 1, pipSel.pipSelectionFilters);

					// When the filters produce no text, no row is added.
					if (!txt.IsNullOrEmpty()) {
						string ttxt = HasPipsEventConstraint.PipConstraintTooltipText(1, 1, pipSel.pipSelectionFilters);
						Sprite sprite = HasPipsEventConstraint.PipConstraintSprite(pipSel.pipSelectionFilters);

						infoUI.AddItemWPrefix(sprite, LocKey.RAW(txt), LocKey.RAW(ttxt));
						NConstraints++;
					}
				}
			}
		}
    }
}
