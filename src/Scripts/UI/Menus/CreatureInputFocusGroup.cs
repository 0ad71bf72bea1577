using Cat;
using Cat.Recorders;

public class CreatureInputFocusGroup : InputFocusGroup<Creature>
{
    public override StaticInput.ActionSetHandle ActionHandle => StaticInput.ActionSetHandle.GameControls;
}
