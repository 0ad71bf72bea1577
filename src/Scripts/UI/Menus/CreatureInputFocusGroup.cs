/*
 * Focus group over creatures that uses the GameControls action set.
 */
using Cat;

public class CreatureInputFocusGroup : InputFocusGroup<Creature>
{
    public override StaticInput.ActionSetHandle ActionHandle => StaticInput.ActionSetHandle.GameControls;
}
