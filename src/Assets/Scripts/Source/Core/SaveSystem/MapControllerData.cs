/*
 * Bridges the live map and the save system through per-terrain MapTerrainData entries, indexed
 * like the list from GetAllInnerTerrains. Saving is SetValues, which copies from the terrains,
 * then Save, which writes each entry plus the map and road controller save data. Loading is Load
 * then GetValues; both are coroutines that yield when CheckFrameElapsed(1) reports a spent frame.
 * Load and Save use the stored mapController, so Connect or SetValues must run first.
 */
using System.Collections;

public class MapControllerData : AbstractSaveData {
	/// <summary>
	/// One entry per terrain; entry i is built with id i, so its storage keys follow the array
	/// index.
	/// </summary>
	private MapTerrainData[] MapTerrainsData;
	private MapController mapController;
	
	private MapControllerSerializedData _serializedData = new MapControllerSerializedData();
	
	public MapControllerData(int nTerrains) {
		Init(nTerrains);
	}
	
	private void Init(int nTerrains) {
		MapTerrainsData = new MapTerrainData[nTerrains];
		for (int i = 0; i < nTerrains; i++) {
			MapTerrainsData[i] = new MapTerrainData(i);
		}
	}

	public void SetValues(MapController mapController) {
		this.mapController = mapController;
		
		var terrains = mapController.GetAllInnerTerrains();
		// Rebuilding on a count change discards earlier entries and keeps the array index equal to
		// the terrain index.
		if (terrains.Count != MapTerrainsData.Length) {
			Init(terrains.Count);
		}
		
		for (int i = 0; i < terrains.Count; i++) {
			MapTerrainsData[i].SetValues(terrains[i]);
		}
	}
	
	public IEnumerator GetValues(MapController mapController) {
		bool usingNewSerialization = false;
		// load grid size
		if (Game.I.grid.gridSizeX != Game.I.mapController.saveData.gridSizeX || 
		    Game.I.grid.gridSizeY != Game.I.mapController.saveData.gridSizeY) {
				
			// The grid is resized from the loaded map save data before terrains are fetched, so
			// Load must have run first. Regeneration is awaited so the terrain list reflects the
			// new size.
			Game.I.grid.gridSizeX = Game.I.mapController.saveData.gridSizeX;
			Game.I.grid.gridSizeY = Game.I.mapController.saveData.gridSizeY;

			yield return Game.I.RegenerateGrid();
		}
		
		this.mapController = mapController;
		
		var terrains = mapController.GetAllInnerTerrains();
		
		if (!usingNewSerialization) {
			for (int i = 0; i < terrains.Count; i++) {
				// Needs at least terrains.Count entries, or this indexing throws.
				MapTerrainsData[i].GetValues(terrains[i]);
				if (Game.I.mapController.CheckFrameElapsed(1)) yield return null;
			}
		}
	}

	public void Save() {
		for (int i = 0; i < MapTerrainsData.Length; i++) {
			MapTerrainsData[i].Save();
		}
		
		SS.SetSerialized<MapControllerSaveData>("MapControllerSaveData", mapController.saveData);
		SS.SetSerialized<RoadControllerSaveData>("RoadControllerSaveData", mapController.roadController.saveData);
	}

	public IEnumerator Load() {
		mapController.saveData = SS.GetSerializedOrNew<MapControllerSaveData>("MapControllerSaveData");
		
		// gridsize; need to do that way earlier than Map data
		if (Game.I.mapController.saveData.gridSizeX == 0) {
			// A zero width counts as unset and is replaced by a 30 x 20 default, which sizes the
			// entries below to 600.
			Game.I.mapController.saveData.gridSizeX = 30;
			Game.I.mapController.saveData.gridSizeY = 20;
		}

		int n = Game.I.mapController.saveData.gridSizeX * Game.I.mapController.saveData.gridSizeY;
		if (n != MapTerrainsData.Length) {
			Init(n);
		}
		
		for (int iData = 0; iData < MapTerrainsData.Length; iData++) {
			MapTerrainsData[iData].Load();
			if (Game.I.mapController.CheckFrameElapsed(1)) yield return null;
		}
		
		// Road data is read after every terrain entry, under its own fixed key.
		mapController.roadController.saveData = SS.GetSerializedOrNew<RoadControllerSaveData>("RoadControllerSaveData");
	}

	public override string ToString() {
		string me = "";
		foreach (MapTerrainData terrainData in MapTerrainsData) {
			me += $"\n{terrainData}";
		}
		
		return me;
	}

	public void Connect(MapController mapController) {
		this.mapController = mapController;
	}
}
