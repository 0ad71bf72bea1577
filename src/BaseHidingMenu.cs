/*
 * On Start, initialises the hiding menu and then applies the hinted and shown deltas set in the
 * inspector.
 */
using UnityEngine;

public class BaseHidingMenu : HidingMenuHandler
{
	public int hintedDelta;
	public int shownDelta;

	public void Start()
	{
		Initialise();

		SetHintedDelta(hintedDelta);
		SetShownDelta(shownDelta);
	}
}
