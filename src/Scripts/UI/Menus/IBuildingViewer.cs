// A menu that lets the player look through the buildings (the building viewer and its simpler form).
public interface IBuildingViewer
{
}
