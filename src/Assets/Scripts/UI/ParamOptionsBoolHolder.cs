/*
 * Bool option whose default and apply step come from delegates, so readFunc must be assigned
 * before InitParameters runs.
 */
using UnityEngine;

public class ParamOptionsBoolHolder : OptionsBoolHolder
{
    public System.Func<bool> readFunc;
    public System.Action<bool> onApply;

    protected override void InitParameters()
    {
        defaultIsOn = readFunc();
    }

    protected override void ApplyValue(bool b)
    {
        onApply.Trigger(b);
    }
}
