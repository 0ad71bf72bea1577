using UnityEngine;

public class ProductionArrowInfoUI : GameVisualElement
{
	// This class adapts ProductionArrowUI to present informacion in a readable way
	private ProductionArrowUI productionArrowUI;

	public void Initialise()
	{
		this.productionArrowUI = GetComponentInChildren<ProductionArrowUI>();
	}
	public void SetProduction(int nStages, ProductionType prodType)
	{
		this.productionArrowUI.SetProduction(nStages, nStages, nStages, prodType);
	}
}
