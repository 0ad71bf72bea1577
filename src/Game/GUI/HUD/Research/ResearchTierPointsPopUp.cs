/*
 * Shows one integer point count as the text of its TextUI.
 */
using System;

public class ResearchTierPointsPopUp : GameUIElement
{
	public TextUI textUI;

	public void SetPoints(int p)
	{
		textUI.Text = String.Format("{0}", p);
	}
}
