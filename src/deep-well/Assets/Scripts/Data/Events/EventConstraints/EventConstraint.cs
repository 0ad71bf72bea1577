using UnityEngine;

public abstract class EventConstraint : MonoBehaviour
{
    public bool forcedConstraint;
    public bool SkipAgepedia;
    // @true if checks are being made because an event is continuing
    public abstract bool CheckValidity(bool continuousState, out string errorStr);
    public virtual bool TestAddConstraints()
    {
        return false;
    }
    public virtual Sprite Sprite
    {
        get {  return null; }
    }
    public virtual string Text
    {
        get { return ""; }
    }
    public virtual string TooltipText
    {
        get { return "TODO"; }
    }
}
