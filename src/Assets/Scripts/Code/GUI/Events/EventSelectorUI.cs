/*
 * Shows a titled row for the event's EventSelector, if its logic prefab has one, using the
 * selector's definition-type sprite, key and tooltip key.
 */
using UnityEngine;

public class EventSelectorUI : GameUIElement {

    public void SetSelectors(EventDefinition eventDef) {
        EventSelector selector = EventController.LoadEventLogicPrefab(eventDef).GetComponent<EventSelector>();
        InfoContainerUI infoUI = GetComponent<InfoContainerUI>();
        
        infoUI.SetTitle("selector", "info_event_selector");

		if (selector != null) {
			Sprite sp = SpritesHandler.Instance.GetGameDefinitionSprite(selector.DefinitionType);

			System.Collections.Generic.List<string> fullParams = new System.Collections.Generic.List<string>();
			
			// The number text is always parameter 0, shared by the row text and its tooltip.
			fullParams.Add(selector.NumberText);
			if (selector.TooltipParams != null) {
				fullParams.AddRange(selector.TooltipParams);
			}
			
			infoUI.AddItem(sp, new LocKey(selector.Key, fullParams.ToArray()), new LocKey(selector.TooltipKey, fullParams.ToArray()));
		}
    }
}
