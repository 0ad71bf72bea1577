/*
 * Fills a fixed set of child ResourcePopUp slots from a resource list, one slot per resource in
 * order, and hides the rest. With an empty list, noResPivot is shown if there is one; otherwise
 * the first slot shows the blank resource type without a max. Initialise must run first to collect
 * the slots.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResourceGroupUI : GameUIElement
{
	public GameObject noResPivot;
	
	ResourcePopUp[] resourceUIs;
	
	public void Initialise()
	{
		resourceUIs = GetComponentsInChildren<ResourcePopUp>();

		foreach (var resUI in resourceUIs)
		{
			resUI.showMax = true;
		}
	}

	public void SetResources(List<Resource> resources)
	{
		var hasResources = resources.Count > 0;
		if (noResPivot != null)
		{
			noResPivot.SetActiveFast(!hasResources);
		}
		
		for (var resIndex = 0; resIndex < resources.Count; resIndex++)
		{
			var resource = resources[resIndex];
			// Resource i goes into slot i, so the list is expected to be no longer than the number
			// of child slots.
			var resUI = resourceUIs[resIndex];
			
			resUI.showMax = true;

			resUI.Set(resource);
			resUI.Show();
			
			resUI.ConnectToAgepedia(resource.type, InfoType.Name);
		}

		for (int i = resources.Count; i < resourceUIs.Length; i++)
		{
			var resUI = resourceUIs[i];
			if (i == 0)
			{
				if (noResPivot != null)
				{
					resUI.Hide();
				}
				else
				{
					resUI.showMax = false;
					resUI.Set(Game.I.resourcesHandler.blankResourceType);
					resUI.Show();
				}
			}
			else
			{
				resUI.Hide();
			}
		}
	}
}
