/*
 * Effect row view adding description text, effect icon and special-state icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class EffectUI : ValuedIconUI {
	
	public TextUI descriptionUI;
	public Image effectIcon;
	public Image ssIcon;
	
	public string TooltipText {
		get { return ""; }
	}
}
