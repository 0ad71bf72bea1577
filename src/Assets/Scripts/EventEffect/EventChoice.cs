/*
 * A choice component placed on child objects. pathIndex groups choices into paths, the object's
 * name identifies the choice, and weight sets how likely it is to be picked within its path.
 */
using Cat;
using UnityEngine;

public class EventChoice : MonoBehaviour
{
	public int pathIndex;
	public string lockey;
	public EventDuration Duration;
	public bool Mystery;

	public string OutcomeLocKey;

	public string forcedLocKey;

	public EventDefinition relatedEventDef;

	public int LastingTurns => EventDefinition.LastingTurnsFromDuration(Duration, false);

	/// <summary>
	/// The GameObject's name is the choice's identity. It is saved as the choice path and matched
	/// again by GetChoice.
	/// </summary>
	public string ChoicePath => base.name;

	public float weight = 1f;

	public EventOutcome outcome = EventOutcome.Neutral;
}
