/// <summary>
/// Chance settings serialized on an EventClass asset (the chances in play are PConfig's EventClassChances; no code reads these)
/// </summary>
[System.Serializable]
public class EventClassChanceParameters
{
}
