using UnityEngine;
using UnityEngine.UI;

public class UIBoon : GameUIElement
{
    //Like an arrived starter event, but with traits and games definitions

    public TraitGUI TraitUI;
    public ValuedIconUI GameDefUI;
    public TextUI PageText;
    
    public EffectRecapUI EffectRecapUI;

    public void SetBoon(Boon boon)
    {
        //Whatever it is, set the trait's information. 
        TraitUI.SetTrait(boon.PTrait);
        
        if (boon.GED != null)
        {
            GameDefUI.SetActive(true);
            GameDefUI.Assign(boon.GED);
        }
        else //Add a text for all buildings
        {
            GameDefUI.SetActive(true);
            GameDefUI.Assign(SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.BuildingDefinition), 
                             LocKey.RAW("All buildings"));
        }
    }

    public void SetBoonEvent(EventDefinition eDef)
    {
        if (eDef == null) return;
        GameDefUI.SetActive(true);
        GameDefUI.Assign(eDef);

        EffectRecapUI.SetEffectsFromEvent(eDef, false, false);
    }
}
