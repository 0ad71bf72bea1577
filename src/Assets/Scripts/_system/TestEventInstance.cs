/*
 * Displays one event definition as a text label in the test grid, showing its normalised weight,
 * its status string, a short nature tag and an "[any]" prefix, coloured by weight. SetEvent must
 * be called first because it fetches the text component, and SetStatus must come before SetWeight,
 * which writes the stored status into the text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class TestEventInstance : MonoBehaviour
{
    
    TextMeshProUGUI tm;
    private EventDefinition ev;
    private string status;

    public void SetEvent(EventDefinition ev)
    {
        tm = gameObject.GetComponentInChildren<TextMeshProUGUI>();
        this.ev = ev;
        tm.text = ev.name;
    }

    public void SetStatus(string s)
    {
        status = s;
    }

    /// <summary>
    /// Produces text such as "0.40 | status Fl"; a nature not listed below gets an empty tag.
    /// </summary>
    public void SetWeight(float v)
    {
        tm.text = $"{v:0.00} | {status}";
        tm.color = LerpColorInverted(v);
        var natureStr = "";
        switch (ev.Nature)
        {
            case EventNature.ScaleFlow:
                natureStr = "Fl";
                break;
            case EventNature.Season:
                natureStr = "Se";
                break;
            case EventNature.Risk:
                natureStr = "R";
                break;
            case EventNature.Apocalyptic:
                natureStr = "Ap";
                break;
            case EventNature.Lucky:
                natureStr = "Lu";
                break;
            case EventNature.Minor:
                natureStr = "Min";
                break;
        }

        tm.text += " " + natureStr;
        if (ev.GetMainClass().isAny)
        {
            tm.text = "[any] " + tm.text;
        }
    }

    /// <summary>
    /// Inverts the scale so weight 1 is green and weight 0 is white; e.g. 0.75 maps to 0.25,
    /// halfway between green and yellow.
    /// </summary>
    public Color LerpColorInverted(float v)
    {
        return LerpColor(1-v);
    }

    /// <summary>
    /// Below 0.5 blends green to yellow, from 0.5 yellow to red, and exactly 1 is white; e.g. 0.75
    /// gives t = 0.5 between yellow and red.
    /// </summary>
    public Color LerpColor(float v)
    {
        if (v == 1)
        {
            return Color.white;
        }
        
        if (v < 0.5f)   
        {
            return Color.Lerp(Color.green, Color.yellow, v*2);
        }
        else
        {
            return Color.Lerp(Color.yellow, Color.red, (v-0.5f)*2);
        }
    }

}
