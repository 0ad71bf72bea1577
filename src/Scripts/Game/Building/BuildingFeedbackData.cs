/// <summary>
/// Copies a building's state, activation and action choice, plus a showMore flag, and keeps the
/// building reference in Set.
/// </summary>
public struct BuildingFeedbackData
{
	public BuildingState state;
	public bool activated;
	public bool showMore;
	public ActionChoice actionChoice;
	public Building building;
	
	public void Set(Building _building, bool showMore)
	{
		state = _building.state;
		activated = _building.activated;
		actionChoice = _building.ActionChoice;
		this.showMore = showMore;
		building = _building;
	}
}
