/// <summary>
/// Lists only elements whose CanInteract returns true when the list is refreshed.
/// </summary>
public class InteractableUIFocusGroup : InputFocusGroupUI<InteractableUIElement>
{
    protected override bool ConsiderInList(InteractableUIElement item) {
        return item.CanInteract();
    }
}
