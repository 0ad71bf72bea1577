/*
 * Places one labelled marker for each loaded event definition on a graph whose origin is set by
 * the two axis objects. Start loads every EventDefinition asset under the "Events" resources
 * folder and then calls Draw. Draw keeps the events that either have a condition on targetScale or
 * have no scale conditions at all. ShowEvent instantiates each marker, positions it and records it
 * in eventGos so that Clear can later destroy them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EventGrapher : MonoBehaviour
{
    float max_y = 9;
    float max_x = 5;

    public ScaleDefinition targetScale;
    public GameObject eventGoPrefab;

    List<GameObject> eventGos;

    EventDefinition[] eventsList;

    float random_offset_magnitude = 0.2f;
    public GameObject x_axis_go;
    public GameObject y_axis_go;

    void Start()
    {
        eventsList = Resources.LoadAll<EventDefinition>("Events");

        eventGos = new List<GameObject>();

        Draw();
    }

    void Draw()
    {
        foreach (EventDefinition e in eventsList)
        {
            ScaleCondition justScaleCondition = null;
            bool hasScale = false;
            foreach(ScaleCondition sc in e.scaleConditions)
            {
                // Only the first condition that refers to targetScale is used; any later
                // conditions on the same scale are ignored.
                if (sc.scale == targetScale)
                {
                    hasScale = true;
                    justScaleCondition = sc;
                    break;
                }
            }
            bool noScaleConditions = e.scaleConditions == null || e.scaleConditions.Count == 0;

            if (hasScale)
            {
                // The x position comes from that condition's minValue, while y stays at 0 for
                // every marker drawn here.
                ShowEvent(e, justScaleCondition.minValue, 0);
            }
            else if (noScaleConditions)
            {
                ShowEvent(e, 0, 0);
            }
        }
    }

    void ShowEvent(EventDefinition e, float value_x, float value_y)
    {
        GameObject eventGo = Instantiate(eventGoPrefab);
        eventGo.transform.Find("Text").GetComponent<TextMesh>().text = e.name;
        // x is scaled so that a value of Config.MAX_SCALE_VALUE lands max_x (5) units right of the
        // y axis. y divides by a fixed 100, so value_y 50 would land 4.5 units above the x axis.
        eventGo.transform.position = new Vector3(y_axis_go.transform.position.x + value_x * max_x / Config.MAX_SCALE_VALUE, x_axis_go.transform.position.y + value_y * max_y / 100, 0);
        // Adds 0 to 0.2 units of positive jitter on each axis, so events with equal values do not
        // sit exactly on top of each other.
        eventGo.transform.position = eventGo.transform.position + new Vector3(random_offset_magnitude * UnityEngine.Random.value, random_offset_magnitude * UnityEngine.Random.value, 0);
        eventGo.transform.parent = this.transform;
        eventGo.name = "EVENT_" + e.name;
        eventGos.Add(eventGo);
    }

    void Clear()
    {
        foreach (GameObject eventGO in eventGos)
        {
            Destroy(eventGO);
        }
        // The list is emptied after the objects are destroyed, so it never holds references to
        // destroyed markers.
        eventGos.Clear();
    }
}
