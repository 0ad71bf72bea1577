/*
 * A message panel that lets the player choose research. It keeps a static instance reference set
 * in Awake. Initialise collects the choice-instance components under each configured layer into
 * allInstances, one list per layer in the same order, and ties each to the game's research tree.
 * AssignResearchContainer stores the first choice instance. ShowChoices enables or disables every
 * choice according to whether that instance is reachable, then opens the menu. If nothing was
 * assigned, every choice is shown disabled.
 */
using System.Collections.Generic;
using UnityEngine.UI;

public class ResearchChoiceMessage : MessagePanel
{
	private static ResearchChoiceMessage _instance;
	public static ResearchChoiceMessage I => _instance;

	public List<UnityEngine.Transform> instanceLayers;

	ResearchTreeInstance_Tree firstChoiceInstance;
	
	List<List<ResearchTreeInstance_ChoiceMessage>> allInstances = new List<List<ResearchTreeInstance_ChoiceMessage>>();
	
	public Button randomChoiceButton;

	public override void Awake()
	{
		_instance = this;
		
		base.Awake();
	}

	/// <summary>
	/// False while no first choice instance is assigned, which leaves every choice disabled.
	/// </summary>
	public bool CanInteractAndChoose => firstChoiceInstance != null && firstChoiceInstance.IsReachable();

	public override void Initialise()
	{
		base.Initialise();
		
		for (var layerIndex = 0; layerIndex < instanceLayers.Count; layerIndex++)
		{
			var layer = instanceLayers[layerIndex];
			var instancesInLayer = layer.GetComponentsInChildren<ResearchTreeInstance_ChoiceMessage>();
		
			// allInstances is indexed by layer, so ShowChoices expects Initialise to have run and
			// to match instanceLayers.
			allInstances.Add(new List<ResearchTreeInstance_ChoiceMessage>(instancesInLayer));

			for (var i = 0; i < instancesInLayer.Length; i++)
			{
				instancesInLayer[i].Initialise(Game.I.researchTree);
			}
		}
	}

	public void AssignResearchContainer(ResearchTreeInstance_Tree firstChoiceInstance, BuildingResearchContainer currentContainer)
	{
		this.firstChoiceInstance = firstChoiceInstance;
	}

	public void ShowChoices()
	{
		for (var layerIndex = 0; layerIndex < instanceLayers.Count; layerIndex++)
		{
			var instances = allInstances[layerIndex];

			for (var instanceIndex = 0; instanceIndex < instances.Count; instanceIndex++)
			{
				instances.ForEach(x => x.SetChoiceEnabled(CanInteractAndChoose));
			}
		}

		OpenMenu(false);
	}
}
