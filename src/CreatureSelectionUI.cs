// The hiding menu where creatures are listed to be picked.
public class CreatureSelectionUI : HidingMenuHandler
{
}
