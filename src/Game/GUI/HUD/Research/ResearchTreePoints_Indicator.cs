/*
 * Shows research points as current, arrow and maximum. SetPoints and SetMaxOnly rewrite a number
 * only when it differs from the cached value. The methods that write words instead of numbers
 * reset both caches to -1, so the next numeric call always rewrites both fields.
 */
using Cat.Localization;
using UnityEngine.UI;

public class ResearchTreePoints_Indicator : GameUIElement
{
	/// <summary>
	/// -1 works as "nothing cached", because a real point count never matches it, so the first
	/// SetPoints always writes.
	/// </summary>
	private int prevCurrent = -1;
	private int prevMax = -1;

	public TextUI pointsCurrentTextUI;
	public Image smallArrowUI;
	public TextUI pointsMaxTextUI;

	public void SetPoints(int current, int max)
	{
		Show();

		pointsCurrentTextUI.SetActive(true);
		smallArrowUI.SetActive(true);
		pointsMaxTextUI.SetActive(true);
		
		if (current != prevCurrent)
		{
			pointsCurrentTextUI.Text = current.ToString();
			prevCurrent = current;
		}

		if (max != prevMax)
		{
			pointsMaxTextUI.Text = max.ToString();
			prevMax = max;
		}
	}

	public void SetMaxOnly(int max)
	{
		Show();

		pointsCurrentTextUI.SetActive(false);
		smallArrowUI.SetActive(false);
		pointsMaxTextUI.SetActive(true);

		if (max != prevMax)
		{
			pointsMaxTextUI.Text = max.ToString();
			prevMax = max;
		}
	}

	public void SetMaxReached()
	{
		Show();

		pointsCurrentTextUI.SetActive(false);
		smallArrowUI.SetActive(false);

		// Only the maximum field stays in use, and it now carries the localized "max reached" text
		// instead of a number.
		pointsMaxTextUI.Text = LocalizationEngine.GetText("research_max");

		prevCurrent = -1;
		prevMax = -1;
	}

	public void SetAllCompleted()
	{
		Show();

		pointsCurrentTextUI.SetActive(false);
		smallArrowUI.SetActive(false);

		pointsMaxTextUI.Text = LocalizationEngine.GetText("research_completed");

		prevCurrent = -1;
		prevMax = -1;
	}

	public void SetText(string s1, string s2)
	{
		Show();

		pointsCurrentTextUI.SetActive(true);
		smallArrowUI.SetActive(true);
		pointsMaxTextUI.SetActive(true);
		
		pointsCurrentTextUI.Text = s1;
		pointsMaxTextUI.Text = s2;

		prevCurrent = -1;
		prevMax = -1;
	}
}
