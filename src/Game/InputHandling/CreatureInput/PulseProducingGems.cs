/*
 * UI element for one gem that highlights the buildings, creatures and inner terrains producing it.
 * Activate regathers the producers and pulses them, or cycles the camera through them one at a
 * time. Releasing the press runs the same pulse again. Holding past the configured hold time
 * instead pulses them all with desaturation, which release or Exit turns off. In cheat modes,
 * activation also grants the gem or shifts its related scale flow depending on the modifier key.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PulseProducingGems : InteractableUIElement
{
	public ResourceType gem;
	
	/// <summary>
	/// Refilled by GatherElements on activation and on hold. A release without a hold reuses
	/// whatever the last gather found.
	/// </summary>
	List<GameElement> elementsCache = new List<GameElement>();

	private float holdTime;
	private bool triggeredHoldAction;
	/// <summary>
	/// Index of the element last zoomed to, advanced by PulseCycling while cycling.
	/// </summary>
	int zoomIndex = 0;

	public override void ActivateUp()
	{
		base.ActivateUp();

		// Without a triggered hold, repeats the tap pulse. After a hold, ends the desaturation the
		// hold started.
		if (!this.triggeredHoldAction)
			PulseUtilities.PulseCycling(this.elementsCache, ref zoomIndex);
		else
			PulseUtilities.DisablePulseDesaturated();

		// Resets the hold state so the next press starts counting from zero.
		this.holdTime = 0f;
		this.isHolding = false;
		this.triggeredHoldAction = false;
	}

	public override void Update()
	{
		base.Update();

		if (this.isHolding)
		{
			this.holdTime += Time.deltaTime;

			// The hold action fires at most once per press, once accumulated time reaches the
			// configured threshold.
			if (!this.triggeredHoldAction && this.holdTime >= OConfig.Instance.uiHoldTime)
			{
				this.triggeredHoldAction = true;

				// Pulse all buildings and creatures that produce this resource
				GatherElements();
				PulseUtilities.EnablePulseDesaturated(this.elementsCache);
			}
		}
	}

	public override void Exit()
	{
		PulseUtilities.DisablePulseDesaturated();
		base.Exit();
	}

	public override void Activate()
	{
		base.Activate();
		
		GatherElements();

		PulseUtilities.PulseCycling(this.elementsCache, ref zoomIndex);

		// LeftControl grants 100 of the gem. LeftShift moves the related scale flow by 1, up or
		// down by localizeAsPlusScale. With neither key held, 10 are granted. The early returns
		// skip the 10-gem grant.
		if (TConfig.I.CheatModeOn || TConfig.I.CheatForLocalization)
		{
			if (Input.GetKey(KeyCode.LeftControl))
			{
				Game.I.resourcesHandler.AddCheatResources(new List<Resource> { new Resource(this.gem, 100) });
				Game.I.resourcesPoolGui.RefreshShownKnownPopUps();

				return;
			}
			else if (Input.GetKey(KeyCode.LeftShift))
			{
				if (this.gem.localizeAsPlusScale)
					Game.I.scalesHandler.IncreaseFlow(this.gem.RelatedScaleDef, 1);
				else
					Game.I.scalesHandler.DecreaseFlow(this.gem.RelatedScaleDef, 1);
				return;
			}

			Game.I.resourcesHandler.AddCheatResources(new List<Resource> { new Resource(this.gem, 10) });
			Game.I.resourcesPoolGui.RefreshShownKnownPopUps();
		}
	}

	private void GatherElements()
	{
		this.elementsCache.Clear();
		// Add producing buildings
		List<Building> buildingsPulsing = Game.I.buildingsHandler.ActivableBuildings();
		for (int i = 0; i < buildingsPulsing.Count; i++)
		{
			Building b = buildingsPulsing[i];
			// Buildings count when their total is non-zero, negative included, while creatures and
			// terrains need a positive total.
			if (b.GetTotalProducedGems(this.gem) != 0)
				this.elementsCache.Add(b);
		}

		// Add producing creatures
        var creaturesPulsing = Game.I.creaturesHandler.GetAllCreatures().Where(c => c.GetTotalProducedGems(this.gem) > 0);
		foreach (var c in creaturesPulsing)
			this.elementsCache.Add(c);

        var terrainsPulsing = Game.I.mapController.GetAllInnerTerrains().Where(c => c.GetTotalProducedGems(this.gem) > 0);
        foreach (var t in terrainsPulsing)
            this.elementsCache.Add(t);
    }
}
