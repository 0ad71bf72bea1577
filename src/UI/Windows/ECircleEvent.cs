using TMPro;
using UnityEngine;

/// <summary>
/// An event shown by name in the development event graphs (CircularEventTree, TestEventTree's branches)
/// </summary>
public class ECircleEvent : MonoBehaviour
{
    public TextMeshProUGUI tm;
    [System.NonSerialized] public EventDefinition eventDefinition;

    public void SetEvent(EventDefinition ev)
    {
        if (tm == null) tm = GetComponentInChildren<TextMeshProUGUI>();
        eventDefinition = ev;
        tm.text = ev.name;
    }
}
