/*
 * Bool option stored under tutorial_on that reads and writes OConfig's showTutorial flag.
 */
using UnityEngine;

public class TutorialOptionHolder : OptionsBoolHolder
{
    protected override void InitParameters()
    {
        options_key = "tutorial_on";
        defaultIsOn = OConfig.Instance.showTutorial;
    }

    protected override void ApplyValue(bool b)
    {
        OConfig.Instance.showTutorial = b;
    }
}
