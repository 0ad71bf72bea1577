/*
 * Each frame, rebuilds a TextMeshPro label on the same GameObject with the current day and, for
 * every scale balance, its clamped value and its target from the scales handler. It also mirrors
 * these into the inspector-visible values array.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class DebugScalesValues : MonoBehaviour
{
    [Serializable]
    public struct ScaleValue
    {
	public string scaleName;
	public int current;
	public float target;
    }

    ScalesHandler scalesHandler;
    TextMeshProUGUI textUI;
    
    public ScaleValue[] values;
    void Update()
    {
	// The lookups run once, on the first frame with no handler, and the values array is sized to
	// the balance count at that moment.
	if (scalesHandler == null)
	{
	    scalesHandler = FindObjectOfType<ScalesHandler>();
	    values = new ScaleValue[scalesHandler.AllBalances.Count];
	    textUI = GetComponent<TextMeshProUGUI>();
	}
	textUI.text = $"Day: {Game.CurrentDay}\n";
	for (int i = 0; i < scalesHandler.AllBalances.Count; i++)
	{
	    ScaleBalance sb = scalesHandler.AllBalances[i];
	    values[i].scaleName = sb.scale.name;
	    values[i].current = sb.ActualScaleValue;
	    values[i].target = scalesHandler.GetScaleTargetValue(sb.Scale);
	    textUI.text +=$"{values[i].scaleName}: {values[i].current} (T: {values[i].target})\n";
	}
    }
}
