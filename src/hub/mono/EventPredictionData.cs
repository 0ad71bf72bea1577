/*
 * Stores one event prediction's save record under prd plus its id, for example prdq0. On load it
 * links the prediction back to its event class and event, and for active records to a rebuilt
 * event logic.
 */
using UnityEngine;

public class EventPredictionData : AbstractSaveData
{
	const string prefix = "prd";

	public string id;

	public PredictionSaveData saveData = new PredictionSaveData();

	public EventPredictionData(string id)
	{
		this.id = id;
	}

	/// <summary>
	/// Takes the prediction's saveData and writes the class and event IDs into it, using 0 when
	/// either is null.
	/// </summary>
	public void SetValues(EventPrediction pred)
	{
		this.saveData = pred.saveData;
		saveData.clID = pred.eventClass != null ? pred.eventClass.ID : 0;
		saveData.eID = pred.Event != null ? pred.Event.ID : 0;
	}

	/// <summary>
	/// A class ID of 0 skips the class lookup. If no class results, the class with ID 0 is used and
	/// an error is logged. The event is looked up only for an ID above 0, and a logic is built only
	/// when the event is found and the record is marked active.
	/// </summary>
	public void GetValues(EventPrediction pred)
	{
		pred.saveData = this.saveData;
		if (saveData.clID > 0)
			pred.eventClass = Game.I.eventController.GetClassByID(saveData.clID);

		if (pred.eventClass == null)
		{
			Debug.LogError("Could not load event class - forced to Any");
			pred.eventClass = Game.I.eventController.GetClassByID(0);
		}

		if (saveData.eID>0)
		{
			pred.Event = DefinitionsHelper.GetDefinitionByID<EventDefinition>(saveData.eID);
			if (pred.Event == null)
			{
				Debug.LogError("Could not load event with id " + saveData.eID);
			}

			if (pred.Event != null && pred.saveData.active)
			{
				EventLogic logic = Game.I.eventController.LoadActiveEventFromData(pred.Event, pred);
				if (logic != null)
					pred.AssignLogic(logic);
			}
		}
	}

	public void Save()
	{
		SS.SetSerialized(prefix + id, saveData);
	}

	public void Load()
	{
		this.saveData = SS.GetSerializedOrNew<PredictionSaveData>(prefix + id);
	}

	public override string ToString()
	{
		string str = "";

		str += "Prediction : " + id;
		str += string.Format("\nEvent nature: {0}", saveData.nature);
		str += string.Format("\nTurns positive : {0}", saveData.turnsBeforeArrival);
		str += string.Format("\nApocaliptic : {0}", saveData.apocaliptic);
		str += string.Format("\nDay of arrival : {0}", saveData.dayOfArrival);

		return str;
	}
}
