/*
 * Saves and restores one active event under keys built from its ID, so ID 5 uses
 * active_event_5_name.
 */
using UnityEngine;

public class EventData : AbstractSaveData
{

	public int activeEventId;
	public string eventName;
	public int remainingTurns;
	public string choicePath;


	public EventData(int activeEventId)
	{
		this.activeEventId = activeEventId;
	}


	/// <summary>
	/// Captures only the event's name and remaining turns. choicePath is not set here.
	/// </summary>
	public void SetValues(EventLogic logic)
	{
		eventName = logic.GetEventDefinition().name;
		remainingTurns = logic.GetRemainingTurns();
	}


	/// <summary>
	/// Only the remaining turns are pushed back into the logic. The name and choice path are only
	/// saved and loaded.
	/// </summary>
	public void GetValues(EventLogic logic)
	{
		logic.ForceRemainingTurns(this.remainingTurns);
	}


	public void Save()
	{
		SS.SetString(string.Format("active_event_{0}_name", activeEventId), eventName);
		SS.SetInt(string.Format("active_event_{0}_remaining_turns", activeEventId), remainingTurns);
		SS.SetString(string.Format("active_event_{0}_choice_path", activeEventId), choicePath);
	}


	/// <summary>
	/// Missing keys fall back to an empty string and zero turns.
	/// </summary>
	public void Load()
	{
		this.eventName = SS.GetString(string.Format("active_event_{0}_name", activeEventId), "");
		this.remainingTurns = SS.GetInt(string.Format("active_event_{0}_remaining_turns", activeEventId), 0);
		this.choicePath = SS.GetString(string.Format("active_event_{0}_choice_path", activeEventId), "");
	}

	public override string ToString()
	{
		string str = "";
		str += "Event : " + eventName;
		str += string.Format("\nREMAINING TURNS: {0}", remainingTurns);
		return str;
	}

}
