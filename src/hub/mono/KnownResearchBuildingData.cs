/*
 * Saves one known research building's definition ID under a key built from its slot id, so slot 3
 * uses kb3id. Load reads the same key, and GetValues hands the ID back through a ref parameter.
 */
using UnityEngine;

public class KnownResearchBuildingData : AbstractSaveData
{
	public int id;
	public int defID;

	const string prefix = "kb";

	public KnownResearchBuildingData(int id)
	{
		this.id = id;
	}

	public void SetValues(int defId)
	{
		this.defID = defId;
	}

	public void GetValues(ref int defId)
	{
		defId = this.defID;
	}

	public void Save()
	{
		SS.SetInt(string.Format("{0}{1}id", prefix, id), defID);
	}

	public void Load()
	{
		defID = SS.GetInt(string.Format("{0}{1}id", prefix, id));
	}

	public override string ToString()
	{
		return string.Format("Known Building {0}: {1}", id, defID);
	}
}
