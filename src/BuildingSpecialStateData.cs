/*
 * Copies a building special state's definition ID and remaining turns from and to the live logic,
 * and stores them through SS under keys built from the building ID and index.
 */
using UnityEngine;

// The saved form of a building's special state: its definition and the turns it has left.
public class BuildingSpecialStateData : AbstractSaveData
{
	const string prefix = "bss";
	private readonly string key;

	public int DefID;
	private int lastingTurns;

	public BuildingSpecialStateData(int buildingId, int index)
	{
		// Example: building 7, index 2 gives key "bss7_2", saved as "bss7_2def" and "bss7_2turns".
		key = $"{prefix}{buildingId}_{index}";
	}

	public void SetValues(BuildingSpecialStateLogic ss)
	{
		DefID = ss.bssDef.ID;
		lastingTurns = ss.LastingTurns;
	}

	public void GetValues(BuildingSpecialStateLogic ss)
	{
		ss.ForceRemainingTurns(lastingTurns);
	}

	public void Save()
	{
		SS.SetInt($"{key}def", DefID);
		SS.SetInt($"{key}turns", lastingTurns);
	}

	public void Load()
	{
		DefID = SS.GetInt($"{key}def");
		lastingTurns = SS.GetInt($"{key}turns");
	}

	public override string ToString()
	{
		return $"BSS {DefID} turns {lastingTurns}";
	}
}
