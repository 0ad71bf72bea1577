/*
 * Shows one constraint row, taking its icon, text and tooltip either from an EventConstraint or
 * from a general icon name plus localization key.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventConstraintUI : GameUIElement {
	
	public Image image;
	public TextUI textUI;

	public void SetConstraint(EventConstraint constraint) {
		image.sprite = constraint.Sprite;
		textUI.Text = constraint.Text;

		this.GetOrAddComponent<OhTooltip>().text = constraint.TooltipText;
	}
	
	public void SetNone() {
		SetNamed("blank", "constraint_none");
	}

	public void SetNamed(string iconName, string key, params string[] pars) {
		image.sprite = SpritesHandler.Instance.GetGeneralIcon(iconName);
		textUI.Text = Cat.Localization.LocalizationEngine.GetText(key, pars);
		// The tooltip key is the text key prefixed with "tp_", formatted with the same parameters.
		this.GetOrAddComponent<OhTooltip>().text = Cat.Localization.LocalizationEngine.GetText("tp_" + key, pars);
	}
}
