/*
 * Shows a cost as a row of resource pop-ups plus a turn counter. The pop-ups are the ResourcePopUp
 * children under costPopUpsDummyTr, found once with inactive ones included and filled in order.
 * ShowResources initialises lazily, so callers need not call Initialise first.
 */
using UnityEngine;
using System.Collections.Generic;
using Cat.Localization;
using UnityEngine.UI;

public class ActionCostUI : MonoBehaviour 
{
	public ValuedIconUI TurnsUI;
	public Transform costPopUpsDummyTr;
    private ResourcePopUp[] costPopUps;
    public Image signIcon;
    
	public void Initialise()
	{
		costPopUps = costPopUpsDummyTr.GetComponentsInChildren<ResourcePopUp>(true);
		for(int i = 0; i < costPopUps.Length; i++)
		{
			costPopUps[i].showMax = true;
		}
	}

	public void SetActionCost(ActionCost cost)
	{ 
		ShowResources(cost.Resources, false);
		SetTurns(cost.Turns);
	}

	public void SetTurns(int n)
	{
		// A missing TurnsUI is tolerated; otherwise the counter is hidden when n is zero or
		// negative.
		if(ObjectUtils.IsNull(TurnsUI))
			return;
		
		TurnsUI.Show(n > 0);
		TurnsUI.SetNumber(n);
	}

    private void ShowPlusSign(bool choice)
    {
        if (ObjectUtils.NotNull(signIcon))
        {
            signIcon.SetActive(choice);
        }
    }

    public void ShowResources(List<Resource> resources, bool signPlus)
    {
	    if (costPopUps == null)
	    {
		    Initialise();
	    }
        
        ShowPlusSign(signPlus);
		var counter = 0;

		// Example: four pop-ups and two resources show the first two and hide the other two; a
		// fifth resource would log a warning and be dropped.
		foreach (var resource in resources)
		{
			if (counter >= costPopUps.Length)
			{
				Cat.Debug.LogWarning(
					$"WARNING: we have buildings that need more than {costPopUps.Length} resources as a cost but not enough UIs");
				break;
			}

			var popUp = costPopUps[counter];
			popUp.Show();

			
            popUp.showMax = true;
			popUp.Set(resource);
            
			// The tooltip and the Agepedia link, when present, point at the resource's type.
			OhTooltip tooltip = popUp.GetComponent<OhTooltip>();
			if(ObjectUtils.NotNull(tooltip))
			{
				tooltip.Fed = resource.type;
			}
			
			ActivateAgepedia agepedia = popUp.GetComponent<ActivateAgepedia>();
			if (ObjectUtils.NotNull(agepedia))
			{
				agepedia.def = resource.type;
			}
			
			counter++;
		}

		for(int i = counter;i < costPopUps.Length; i++)
		{
			costPopUps[i].Hide();
		}
	}
}
