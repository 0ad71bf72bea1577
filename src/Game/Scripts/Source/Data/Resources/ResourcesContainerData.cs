/// <summary>
/// Holds one resource container's save record and writes it under re{seq}data, e.g. re3data, where
/// seq is the position the caller gives. When Game.I.savingAtStartTurn is set, Save adjusts the
/// record only for the write. A scale resource is stored with addedValue 0, and any other resource
/// has addedValue folded into currentValue, so current 10 and added 5 are stored as current 15 and
/// added 5. Both fields are put back afterwards, so the in-memory record keeps its values.
/// SetValues and GetValues pass the record between this object and a ResourcesContainer.
/// </summary>
public class ResourcesContainerData : AbstractSaveData {
	public ResourcesContainer.SaveData saveData;

	private const string prefix = "re";
	
	public void SetValues(ResourcesContainer r) {
		saveData = r.saveData;
	}
	
	public void GetValues(ResourcesContainer r) {
		r.saveData = saveData;
	}
	
	public void Save(int seq) {
		ResourceType r = Game.I.resourcesHandler.GetResourceTypeByID(saveData.defid);
		int temp = saveData.addedValue;
		int currentTemp = saveData.currentValue;
		
		if (Game.I.savingAtStartTurn) {
			if (r.IsScale) {
				saveData.addedValue = 0;
			} else {
				saveData.currentValue += saveData.addedValue;
			}
		}
		
		SS.SetSerialized<ResourcesContainer.SaveData>($"{prefix}{seq}data", saveData);
		
		saveData.addedValue = temp;
		saveData.currentValue = currentTemp;
	}
	
	public void Load(int seq) {
		saveData = SS.GetSerializedOrNew<ResourcesContainer.SaveData>($"{prefix}{seq}data");
	}
	
	public override string ToString() {
		ResourceType r = Game.I.resourcesHandler.GetResourceTypeByID(saveData.defid);
		var nameResource = r != null ? r.name : $"UNKNOWN({saveData.defid}";
		
		return $"Resource {nameResource} current: {saveData.currentValue} reserved {saveData.reservedValue} added {saveData.addedValue}";
	}
}
