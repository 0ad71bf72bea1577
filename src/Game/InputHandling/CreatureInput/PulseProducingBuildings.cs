/*
 * After base activation, pulses every activable building whose definition can produce the
 * configured resource type.
 */
using System.Linq;

public class PulseProducingBuildings : InteractableUIElement
{
	public ResourceType producingResource;
	
	public override void Activate()
	{
		base.Activate();

		var allBuildings = Game.I.buildingsHandler.ActivableBuildings();
		foreach (Building b in allBuildings.Where(b => b.definition.CanProduceResourceType(producingResource)))
		{
			b.Pulse();
		}
	}
}
