/// <summary>
/// Saves every resource container in the handler as a ResourcesContainerData, stored by sequence
/// number after a resources_number count. SetValues follows the dictionary's value order, so
/// sequence numbers are positions, not resource IDs. GetValues matches each saved record to a live
/// container by its defid instead of by position. It skips any defid with no current definition, so
/// a saved resource that no longer exists is dropped. Load rebuilds one entry for each index from 0
/// up to the stored count.
/// </summary>
public class ResourcesHandlerData : AbstractSaveData {
	private int nResources;
	private ResourcesContainerData[] resourcesData;
	
	public void SetValues(ResourcesHandler handler) {
		nResources = handler.resourceContainers.Values.Count;
		resourcesData = new ResourcesContainerData[nResources];
		
		int i = 0;
		foreach (ResourcesContainer container in handler.resourceContainers.Values) {
			resourcesData[i] = new ResourcesContainerData();
			resourcesData[i].SetValues(container);
			i++;
		}
	}
	
	public void GetValues(ResourcesHandler handler) {
		for(int i=0; i < nResources; i++) {
			ResourcesContainerData data = resourcesData[i];
			
			var realResource = handler.GetDefinitionByID(data.saveData.defid);
			
			if (realResource != null) {
				ResourcesContainer real = handler.GetResourceContainer(realResource);
				data.GetValues(real);
			}
		}
	}
	
	public void Save() {
		SS.SetInt("resources_number", nResources);
		
		for (int i = 0; i < resourcesData.Length; i++) {
			resourcesData[i].Save(i);
		}
	}
	
	public void Load() {
		nResources = SS.GetInt("resources_number");
		resourcesData = new ResourcesContainerData[nResources];
		
		for (int i=0; i < nResources; i++) {
			resourcesData[i] = new ResourcesContainerData();
			resourcesData[i].Load(i);
		}
	}

	public override string ToString() {
		string save = "";
		
		for (int i = 0; i < resourcesData.Length; i++) {
			ResourcesContainerData data = resourcesData[i];
			
			save += $"\n{data}";
		}
		
		return save;
	}
}
