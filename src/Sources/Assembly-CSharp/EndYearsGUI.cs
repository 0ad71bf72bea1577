/*
 * Three year markers on the end screen, blank on Awake. Each marker can be set to the off sprite
 * individually or to the on sprite by year count.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndYearsGUI : MonoBehaviour
{
	public Image year1;

	public Image year2;

	public Image year3;

	public Sprite onSprite;

	public Sprite offSprite;

	private void Awake()
	{
		this.HideAll();
	}

	public void HideAll()
	{
		this.year1.sprite = SpritesHandler.Instance.emptySprite;
		this.year2.sprite = SpritesHandler.Instance.emptySprite;
		this.year3.sprite = SpritesHandler.Instance.emptySprite;
	}

	/// <summary>
	/// Only 1, 2 or 3 change a marker. Other values leave all three untouched.
	/// </summary>
	public void ShowEmptyYear(int year)
	{
		if (year == 1)
		{
			this.year1.sprite = this.offSprite;
		}
		if (year == 2)
		{
			this.year2.sprite = this.offSprite;
		}
		if (year == 3)
		{
			this.year3.sprite = this.offSprite;
		}
	}

	/// <summary>
	/// Lights the markers for years below the given one, so SetYear(3) lights year1 and year2. It
	/// never switches a marker back off.
	/// </summary>
	public void SetYear(int year)
	{
		if (year > 1)
		{
			this.year1.sprite = this.onSprite;
		}
		if (year > 2)
		{
			this.year2.sprite = this.onSprite;
		}
		if (year > 3)
		{
			this.year3.sprite = this.onSprite;
		}
	}
}
