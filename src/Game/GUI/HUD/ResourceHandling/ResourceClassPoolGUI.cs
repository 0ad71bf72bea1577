/*
 * Shows one resource class in the resources pool HUD: a header with the class trait's icon and
 * text, a list of pooled resource pop-ups under resUIsPivotTr, and a totals row. Initialise binds
 * the owning ResourcesPoolGui and the trait, removes any leftover pop-ups under the pivot, and
 * opens the list. Enlarge switches between the open list, whose height grows with the number of
 * rows, and a fixed 36-unit collapsed row that shows the totals. Select passes open and close
 * requests to the owning pool GUI. Because of ExecuteInEditMode, Update also runs in the editor
 * and keeps the layout's minimum height equal to the pivot's height.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ResourceClassPoolGUI : InteractableUIElement
{
	LayoutElement layoutElement;
	
	public Image resourceClassIconUI;
    public TextUI resourceClassTextUI;

    ResourceTrait resourceClassTrait;

    List<ResourcePopUpPool> resUIs = new List<ResourcePopUpPool>();

    public RectTransform resUIsPivotTr;

    public RectTransform simpleMaskRectTr;
	public RectTransform dynamicBgRectTr;

	public ResourceClassButton buttonUI;

	ResourcesPoolGui poolGUI;

	RectTransform rectTr;

	void Update()
	{
		// Fetched lazily, because in edit mode Update can run before anything else sets this
		// field.
		if (ObjectUtils.IsNull(layoutElement))
		{
			layoutElement = GetComponent<LayoutElement>();
		}

		layoutElement.minHeight = resUIsPivotTr.rect.height;
	}

	public List<ResourcePopUpPool> GetResourcePopUps()
	{return resUIs;}
	
	public ResourceTrait ClassTrait => resourceClassTrait;
	
	public void AddResourceUI(ResourcePopUpPool resUI)
	{
		if(rectTr == null)
			rectTr = GetComponent<RectTransform>();

		resUI.transform.SetParent(resUIsPivotTr);
		// SetParent keeps the world transform by default, which would change the local scale, so
		// the scale is set back to one.
		resUI.transform.localScale = Vector3.one;
        resUIs.Add(resUI);

		var simpleMaskedUI = resUI.GetComponent<SimpleMaskedUI>();
		// Masked pop-ups are clipped to this group's own mask rect.
		if (simpleMaskedUI != null) 
			simpleMaskedUI.targetRectTr = simpleMaskRectTr;
    }
    public int NResources => resUIs.Count;

    public void Initialise(ResourcesPoolGui poolGUI, ResourceTrait resourceClassTrait)
    {
	    this.poolGUI = poolGUI;
        this.resourceClassTrait = resourceClassTrait;
        
        resourceClassIconUI.AssignSprite(resourceClassTrait.explainSprite);

        if(ObjectUtils.NotNull(resourceClassTextUI))
	        resourceClassTextUI.SetKey(resourceClassTrait.LocKey);

        // Hidden here and turned back on by the Enlarge(true) call at the end of Initialise.
        resUIsPivotTr.gameObject.SetActiveFast(false);
        
        buttonUI.ConnectToAgepedia(resourceClassTrait, InfoType.Name);
        
        foreach (Transform child in resUIsPivotTr)
        {
	        if (child.GetComponent<ResourcePopUpPool>())
	        {
		        // Destroy is deferred to the end of the frame, so removing children inside this
		        // loop does not disturb the iteration.
		        UnityEngine.Object.Destroy(child.gameObject);
	        }
        }
        
        Enlarge(true);
    }

    public void Select(bool selectOn)
    {
	    if (selectOn)
	    {
		    poolGUI.HandleOpenResourceClass(resourceClassTrait);
	    }
	    else
	    {
		    poolGUI.HandleCloseResourceClass(resourceClassTrait);
	    }
    }
    
    const int closedSize = 36;
    
    public ValuedIconUI totalUI;
    public ModValueUI totNextGainUI;
    public ModValueUI totNextCostUI;

    public void Enlarge(bool choice)
    {
	    // Each row takes 18 units plus a 2-unit margin: 4 resources give 74, and none gives 2.
	    int size = NResources * 18 + 2;
	    
	    if (choice)
	    {
		    resUIsPivotTr.gameObject.SetActive(true);
		    totalUI.gameObject.SetActive(false);

		    resUIsPivotTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
	    }
	    else
	    {
		    // When collapsed, the pivot, mask and background all shrink to 36, and the stretcher
		    // is triggered so its rect refits; the expanded branch sizes only the pivot.
		    resUIsPivotTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, closedSize);
		    simpleMaskRectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, closedSize);
		    dynamicBgRectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, closedSize);
		    simpleMaskRectTr.GetComponentInChildren<AutoStretchRectUI>().Trigger();

		    resUIsPivotTr.gameObject.SetActive(false);
		    totalUI.gameObject.SetActive(true);	    
	    }
    }

    /// <summary>
    /// Sums current amounts, next-turn gains and this-turn costs over the rows, and skips modifiers
    /// that are not set so they add zero.
    /// </summary>
    public void UpdateTotals()
    {
	    int t = 0;
	    for (int i = 0; i < resUIs.Count; i++)
	    {
		    var resPopUp = resUIs[i];
		    t += resPopUp.Current;
	    }
	    totalUI.SetNumber(t);
	    
	    float nextGain = 0;
	    for (int i = 0; i < resUIs.Count; i++)
	    {
		    var resPopUp = resUIs[i];
		    if(resPopUp.modNextTurnGain.IsSet)
			    nextGain += resPopUp.modNextTurnGain.Current;
	    }
	    totNextGainUI.SetValue(nextGain);
	    
	    float nextCost = 0;
	    for (int i = 0; i < resUIs.Count; i++)
	    {
		    var resPopUp = resUIs[i];
		    if(resPopUp.modThisTurnCost.IsSet)
			    nextCost += resPopUp.modThisTurnCost.Current;
	    }
	    totNextCostUI.SetValue(nextCost);
    }
}
