/*
 * Icon for a parameterized trait. It shows the trait type's sprite, an optional fitted name, and a
 * tooltip fed with the trait.
 */
using UnityEngine;
using UnityEngine.UI;

public class TraitIconUI : InteractableUIElement
{
    public Image iconUI;
    public TextUI textUI;
    
    public void Assign(ParameterizedTrait ptr)
    {
        // The text field is optional; when absent, only the icon and tooltip are set.
        if (textUI != null)
        {
            UIUtils.FitText(textUI, ptr.GetPrettyName(false));
        }
        
        iconUI.sprite = SpritesHandler.Instance.GetTraitTypeSprite(ptr.trait.TraitType);
        this.GetOrAddComponent<OhTooltip>().Fed = ptr;
    }
}
