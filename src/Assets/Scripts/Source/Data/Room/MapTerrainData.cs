/*
 * Holds one map terrain's persisted state: its base definition ID, extra definition IDs, a
 * MapTerrainSaveData record, dynamic traits as JSON and the IDs of its special states. SetValues
 * reads these from a live MapTerrain. Save and Load move them to and from storage under keys built
 * from terrainId, and GetValues rebuilds the terrain from them. ToSerialized and FromSerialized
 * offer a second route through the plain MapTerrainData_Serialized object.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Flat copy of one entry for a serializer; its fields mirror the private fields of MapTerrainData.
/// </summary>
[Serializable]
public class MapTerrainData_Serialized {
	public int terrainId;
	public int terrainDefinitionID;
	public List<int> terrainAdditionalDefinitions;
	public string dynTraitsJSON;
	public MapTerrainSaveData saveData; 	// @note: the property stuff below wouldn't work properly loading back json from the saveData itself
}

public class MapTerrainData : AbstractSaveData {
	private int terrainId;
	private int terrainDefinitionID;
	/// <summary>
	/// Stored under the key prefix tr{terrainId}add, e.g. tr5add for terrain 5.
	/// </summary>
	private SavedList<int> terrainAdditionalDefinitions;
	private List<int> additionals;
	
	private MapTerrainSaveData saveData = new MapTerrainSaveData();
	
	// dynamic traits
	private DynamicTraits dynamicTraits = new DynamicTraits();
	
	public MapTerrainData(int terrainId) {
		this.terrainId = terrainId;
		this.terrainAdditionalDefinitions = new SavedList<int>($"tr{terrainId}add");
	}

	public void SetValues(MapTerrain t) {
		this.terrainDefinitionID = t.Definition.ID;
		var list = t.additionalDefinitions.ConvertAll(x => x.ID);
		terrainAdditionalDefinitions.SetValues(list);
		saveData = t.saveData;
		dynamicTraits = t.DynamicTraits;
		
		//@duplication_removal 8 aug 2020
		saveData.ssDefs = new int[t.SSComponent.SpecialStatesNumber];
		for (int i = 0; i < t.SSComponent.SpecialStatesNumber; i++) {
			saveData.ssDefs[i] = t.SSComponent.GetSpecialState(i).bssDef.ID;
		}
	}
	
	public void GetValues(MapTerrain t) {
		var def = DefinitionsHelper.GetDefinitionByID<TerrainDefinition>(terrainDefinitionID);
		// An unknown ID falls back to definition ID 9 instead of leaving the terrain without a
		// definition.
		if (def == null) {
			Cat.Debug.LogError($"NULL! Replacing with GRASS");
			def = DefinitionsHelper.GetDefinitionByID<TerrainDefinition>(9);
		}

		// The base definition is prepared and applied first; additional definitions are then
		// applied on top in saved order.
		t.PrepareDefinition(def);
		t.ApplyDefinition(def, true, true);
		
		this.terrainAdditionalDefinitions.GetValues(out additionals);
		for (int i = 0; i < additionals.Count; i++) {
			var addDef = DefinitionsHelper.GetDefinitionByID<TerrainDefinition>(additionals[i]);
			t.ApplyDefinition(addDef, true, true);
		}
		t.saveData = saveData; 
		t.DynamicTraits = dynamicTraits;
		
		//@duplication_removal 8 aug 2020: moved
		t.SSComponent.ClearSpecialStates();
		if (saveData.ssDefs != null) {
			foreach (var item in saveData.ssDefs) {
				var def2 = DefinitionsHelper.GetDefinitionByID<BuildingSpecialStateDefinition>(item);
				t.AddSpecialState(def2);
			}		
		}
	}

	public void Save() {
		// For terrain 5 the keys are tr5def, tr5SD and tr5DT, plus the list keys under tr5add.
		SS.SetInt($"tr{terrainId}def", terrainDefinitionID);
		SS.SetSerialized<MapTerrainSaveData>($"tr{terrainId}SD", saveData);
		SS.SetString($"tr{terrainId}DT", dynamicTraits.JSON);

		terrainAdditionalDefinitions.Save();
	}
	
	public void Load() {
		terrainDefinitionID = SS.GetInt($"tr{terrainId}def");
		saveData = SS.GetSerializedOrNew<MapTerrainSaveData>($"tr{terrainId}SD");
		dynamicTraits.JSON = SS.GetString($"tr{terrainId}DT");

		terrainAdditionalDefinitions.Load();
	}

	public override string ToString() {
		return $"Terrain {terrainId}: {terrainDefinitionID}";
	}
	
	public MapTerrainData_Serialized ToSerialized() {
		var serData = new MapTerrainData_Serialized();
		serData.terrainId = this.terrainId;
		serData.terrainDefinitionID = this.terrainDefinitionID;
		serData.saveData = this.saveData;
		serData.dynTraitsJSON = this.dynamicTraits.JSON;
		
		terrainAdditionalDefinitions.GetValues(out serData.terrainAdditionalDefinitions);
		
		return serData;
	}
	
	public void FromSerialized(MapTerrainData_Serialized ser) {
		terrainId = ser.terrainId;
		terrainDefinitionID = ser.terrainDefinitionID;
		saveData = ser.saveData;
		dynamicTraits.JSON = ser.dynTraitsJSON;
		terrainAdditionalDefinitions.SetValues(ser.terrainAdditionalDefinitions);
	}
}
