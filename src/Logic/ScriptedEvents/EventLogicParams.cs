using UnityEngine;

/// <summary>
/// Description of parameters available for instantiations
/// of event logic prefabs.
/// </summary>
public abstract class EventLogicParams : MonoBehaviour
{

}
