/*
 * Draws a segmented production progress bar that can end in an arrow. SetProduction collapses the
 * stages to one for merged creature or scale mechanics and skips all work when its inputs match
 * the previous call. It then shows one section per stage, enables the previous-fill images up to
 * futureStage, splits 30 units of width among the sections and colours the fills by type. Finally
 * it calls SetStageValue with currentStage / nStages. SetStageValue fills each section from that
 * ratio and fills the arrow from the part beyond the narrowed last section.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProductionArrowUI : GameUIElement
{
	public Image[] barSectionImages;
	public Image[] barSectionFillImages;
	public Image arrowSection;
	public Image arrowFill;
	public Image[] barSectionFillPreviousImages;
	public Image arrowPreFill;

	private bool useArrow;

	/// <summary>
	/// Last currentStage, futureStage, nStages and prodType seen. Starting at -1 keeps a first call
	/// with ordinary values from being skipped.
	/// </summary>
	private int[] pastValues = new int[] { -1, -1, -1, -1 };
	/// <summary>
	/// The arrow takes this width, in the same units as the 30-unit bar, off the last section.
	/// </summary>
	private const int arrowWidth = 8;

	public void SetProduction(int currentStage, int futureStage, int nStages, ProductionType prodType)
	{
		bool foodCreaturesMerged = GConfig.I.newFoodMechanics && prodType == ProductionType.Creatures;
		bool scalesMerged = GConfig.I.easierScalesMechanics && !GConfig.I.scalesLikeProducts && prodType == ProductionType.Scales;

		// Merge creatures under new food mechanics
		if (foodCreaturesMerged)
			nStages = 1;

		// merge scales under easier mechanics
		if (scalesMerged)
			nStages = 1;

		// Stage counts above the section count are clamped to the fill image count.
		if (nStages > this.barSectionImages.Length)
		{
			Debug.LogWarning(string.Format("Not enough bar section images to show {0} stages.", nStages));
			nStages = this.barSectionFillImages.Length;
		}

		// The comparison uses nStages after merging and clamping, so different raw counts that
		// reduce to the same value are treated as unchanged.
		if(pastValues[0] == currentStage && pastValues[1] == futureStage && pastValues[2] == nStages && pastValues[3] == (int)prodType)
			return;

		this.pastValues[0] = currentStage;
		this.pastValues[1] = futureStage;
		this.pastValues[2] = nStages;
		this.pastValues[3] = (int)prodType;

		for (int i = 0; i < nStages; i++)
		{
			this.barSectionImages[i].SetActive(true);
		}
		for (int i = nStages; i < this.barSectionImages.Length; i++)
		{
			this.barSectionImages[i].SetActive(false);
		}
		for (int i = 0; i < futureStage; i++)
		{
			this.barSectionFillPreviousImages[i].enabled = true;
		}
		for (int i = futureStage; i < this.barSectionFillPreviousImages.Length; i++)
		{
			this.barSectionFillPreviousImages[i].enabled = false;
		}
		if (this.arrowPreFill != null)
			this.arrowPreFill.enabled = nStages == futureStage;

		// scalesLikeProducts turns the arrow on for every production type.
		this.useArrow = prodType == ProductionType.Products || foodCreaturesMerged || scalesMerged || GConfig.I.scalesLikeProducts;
		this.arrowSection.SetActive(this.useArrow);
		this.arrowSection.ForceNativeSize();
		this.arrowFill.ForceNativeSize();

		for (int i = 0; i < this.barSectionImages.Length; i++)
		{
			Image img = this.barSectionImages[i];
			img.ForceNativeSize();
			// Example: nStages 3 gives 10 per section, and with the arrow the last section gets 10
			// - 8 = 2.
			float value = 30f / nStages;
			if (i == nStages - 1 && this.useArrow)
				value -= arrowWidth;
			img.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value);
		}
		for (int i = 0; i < this.barSectionFillImages.Length; i++)
		{
			// Fills are 2 narrower than their sections. For example, nStages 1 with the arrow
			// gives 30 - 2 - 8 = 20.
			float value = 30f / nStages - 2;
			if (i == nStages - 1 && this.useArrow)
				value -= arrowWidth;

			Image img = this.barSectionFillImages[i];
			img.ForceNativeSize();
			img.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value);

            // Indexed with the fill array's bounds, so the previous-fill array is read at every
            // index the fill array has.
            Image img2 = this.barSectionFillPreviousImages[i];
            img2.ForceNativeSize();
			img2.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value);
		}

		// The arrow colour is rewritten on every pass to the same value. Types not listed in the
		// switch keep their current colours.
		foreach (Image barFillImage in this.barSectionFillImages)
		{
			switch (prodType)
			{
				case ProductionType.Products:
					barFillImage.color = ColorHelper.Atlantis;
					arrowFill.color = ColorHelper.Atlantis;
					break;
				case ProductionType.Creatures:
					barFillImage.color = ColorHelper.GoldenFizz;
					arrowFill.color = ColorHelper.GoldenFizz;
					break;
				case ProductionType.Machines:
					barFillImage.color = ColorHelper.LightSteelBlue;
					arrowFill.color = ColorHelper.LightSteelBlue;
					break;
				case ProductionType.Scales:
					barFillImage.color = ColorHelper.Viking;
					arrowFill.color = ColorHelper.Viking;
					break;
				case ProductionType.ElderTraits:
				case ProductionType.Task:
					barFillImage.color = ColorHelper.OiledCedar;
					arrowFill.color = ColorHelper.OiledCedar;
					break;
				default:
					break;
			}
		}

		// Example: currentStage 2 of nStages 4 gives a ratio of 0.5.
		this.SetStageValue(currentStage * 1f / nStages, nStages);
	}

	public void SetStageValue(float stageRatio, int nStages)
	{
		for (int i = 0; i < nStages; i++)
		{
			Image img = this.barSectionFillImages[i];

			// Get the ratio corresponding to this stage
			float newFillAmount = stageRatio - (i * 1f / nStages);
			newFillAmount = newFillAmount * nStages;

			// In the last stage, compensate the fact that it is 8 pixels narrower
			float barFill = newFillAmount / ((30f - 8) / 30);
			img.fillAmount = this.useArrow ? barFill : newFillAmount;

			// Arrow is a wider image, so its fill amount is changed by different means
			barFill = (newFillAmount - ((30f - 8) / 30)) * (30f / 8);
			this.arrowFill.fillAmount = Mathf.Clamp01(barFill);
		}

		if(verbose)
			Debug.LogError("Set to stage ratio: " + stageRatio);
	}
}
