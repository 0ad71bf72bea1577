/*
 * At startup, clones the child EffectRecapUI once per test event, fills each clone, then hides the
 * template.
 */
using UnityEngine;

public class EffectRecapUI_Tester : GameUIElement {

    public EventDefinition[] testEvents;
	
	void Awake() {
		EffectRecapUI effectRecapUI = GetComponentInChildren<EffectRecapUI>();

		foreach (EventDefinition eDef in testEvents) {
			EffectRecapUI clone = effectRecapUI.Clone();
			clone.SetEffectsFromEvent(eDef, false);
		}

		effectRecapUI.SetActive(false);
	}
}
