/*
 * Displays a signed number such as +3 or -2 and sizes the element's width to the text. At zero it
 * hides when hiddenIfZero is set. NONE is a sentinel meaning no value yet; IsSet and the change
 * check both compare within 0.01.
 */
using Cat;
using System;
using UnityEngine;
using Math = System.Math;

public class ModValueUI : GameUIElement
{

    public TextUI textUI;

    public bool hiddenIfZero = true;

    const float NONE = -12350f;

    public bool IsSet
    {
        get { return Math.Abs(_current - NONE) > 0.01f; }
    }

    float _current = NONE;


    public float Current { get { return _current; } }

    /// <summary>
    /// Changes smaller than 0.01 are ignored, so 1.004 after 1.0 keeps "+1". Width is 8 units per
    /// character, or 10 with ForceMinFontSize, so "+12" gives 24 or 30.
    /// </summary>
    public void SetValue(float v)
    {
        if (Math.Abs(_current - v) < 0.01f)
        {
            return;
        }

        if (hiddenIfZero && v == 0)
        {
            _current = v;
            Hide();
            return;
        }

        string s;
        if (v > 0)
        {
            s = string.Format("+{0}", v);
        }
        else if (v < 0)
        {
            s = v.ToString();
        }
        else
        {
            s = v.ToString();
        }

        textUI.Text = s;
        _current = v;
        int sL = s.Length;
        if (!OConfig.Instance.ForceMinFontSize)
        {
            RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 8 * sL);
        }
        else
        {
            RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 10 * sL);
        }
        Show();
    }


}
