/*
 * Shows one parameterized trait as an icon slot: background, two icon layers, effect and grid
 * overlays, an optional mask and an optional signed value badge, plus tooltip and encyclopedia
 * hooks. SetTrait fills every part from the trait and resets positions each call because slots are
 * reused; SetEmpty blanks the sprites and hides the object. Enter and Exit hand hovering to the
 * game tooltip, which stays silent for unknown traits.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class TraitGUI : InteractableUIElement
{
	/// <summary>
	/// Starts true so SetEmpty does nothing on a slot never filled; SetTrait clears it even when
	/// handed a null trait.
	/// </summary>
	private bool isEmpty = true;

	public bool showValue = true;

	public bool showCustomValue = true;

	/// <summary>
	/// When false, SetTrait skips the grid sprite, keeping the hiding done by ShowGridImage.
	/// </summary>
	private bool showingGridImage = true;

	/// <summary>
	/// When set, the trait description is appended after the name in the label.
	/// </summary>
	public static bool TEST_DESCRIPTIONS_TOO;

	public TextUI textUI;

	public GameObject nameGO;

	public Image bgImage;

	public Image mainAImage;

	public Image mainBImage;

	public Image effectImage;

	public Image gridImage;

	public Image crossImage;

	public Image errorBGImage;

	public Image valueImage;

	public Image valueBGImage;

	public TextUI valueTextUI;

	public Sprite plusSprite;

	public Sprite minusSprite;

	private ParameterizedTrait ptr;

	public Image frontImage;

	public Material defaultMaterial;

	public OnHoverTooltip hover;

	public ActivateAgepedia agep;

	/// <summary>
	/// Dereferences ptr, so it is only valid after a trait is set.
	/// </summary>
	public float CustomShownValue => ptr.trait.CustomShownValue;

	public bool HasTrait()
	{
		return ptr != null;
	}

	/// <summary>
	/// Dereferences ptr; check HasTrait() first.
	/// </summary>
	public bool HasTrait(ParameterizedTrait t)
	{
		return ptr.Match(t);
	}

	/// <summary>
	/// A null trait logs a warning and returns with the slot active and the previous trait kept.
	/// </summary>
	public void SetTrait(ParameterizedTrait ptr)
	{
		if (isEmpty)
		{
			isEmpty = false;
		}
		this.SetActive(true);
		if (ptr == null)
		{
			Debug.LogWarning("Trait is null!");
			return;
		}
		this.ptr = ptr;
		if (ObjectUtils.NotNull(textUI))
		{
			textUI.Text = ptr.GetPrettyName(permaDisabled: false);
			if (TEST_DESCRIPTIONS_TOO)
			{
				textUI.Text = textUI.Text + "    " + ptr.GetDescription();
			}
		}
		bgImage.sprite = GetBGSprite(ptr.trait);
		bgImage.ForceNativeSize();
		mainAImage.sprite = ptr.Sprite1;
		mainAImage.ForceNativeSize();
		mainBImage.sprite = ptr.Sprite2;
		mainBImage.ForceNativeSize();
		if (ObjectUtils.NotNull(ptr.trait.customIconMaterial))
		{
			mainBImage.material = ptr.trait.customIconMaterial;
		}
		else
		{
			mainBImage.material = defaultMaterial;
		}
		// The Mask on bgImage is added only if missing; in Unity a Mask clips its child graphics
		// to its own shape.
		if (ptr.trait.isMasked)
		{
			frontImage.gameObject.SetActive(value: true);
			bgImage.GetOrAddComponent<Mask>();
			frontImage.sprite = ptr.trait.maskSprite;
		}
		else
		{
			frontImage.SetActive(choice: false);
		}
		effectImage.sprite = GetEffectSprite(ptr.trait);
		effectImage.ForceNativeSize();
		if (showingGridImage)
		{
			gridImage.sprite = GetGridSprite(ptr.trait);
			gridImage.ForceNativeSize();
		}
		crossImage.enabled = ptr.trait.ShowCrossOnTarget;
		mainBImage.rectTransform.anchoredPosition = new Vector2(0f, 0f);
		int valueDyn = ptr.ValueDyn;
		// The badge shows when showValue holds and either the trait asks for its value or custom
		// values are on. The number starts as the dynamic value and is replaced by the custom
		// shown value for custom or percent traits. Examples: -3 shows the minus sprite and "3"; a
		// percent value 1.5 shows "x1.5"; zero hides the sign.
		if (showValue && (ptr.trait.showValue || showCustomValue))
		{
			mainBImage.rectTransform.anchoredPosition = new Vector2(0f, -2f);
			valueBGImage.transform.parent.SetActive(choice: true);
			float num = valueDyn;
			if (showCustomValue)
			{
				num = CustomShownValue;
			}
			if (ptr.trait.UseSpecialPercentValue)
			{
				num = ptr.trait.CustomShownValue;
			}
			valueImage.sprite = ((num > 0f) ? plusSprite : minusSprite);
			valueImage.enabled = !ptr.trait.hideValueSign && !(num == 0f);
			if (num > 0f)
			{
				if (ptr.trait.UseSpecialPercentValue)
				{
					valueTextUI.Text = "x" + num.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					valueTextUI.Text = num.ToString(CultureInfo.InvariantCulture);
				}
			}
			else
			{
				valueTextUI.Text = Mathf.Abs(num).ToString(CultureInfo.InvariantCulture);
			}
			// Without a sign the text moves 2 units left into the freed space.
			if (ptr.trait.hideValueSign)
			{
				valueTextUI.GetComponent<RectTransform>().anchoredPosition = new Vector2(10f, -2f);
			}
			else
			{
				valueTextUI.GetComponent<RectTransform>().anchoredPosition = new Vector3(12f, -2f);
			}
		}
		else
		{
			valueBGImage.transform.parent.SetActive(choice: false);
		}
		// effectOnSide is checked after effectOnTop, so it wins when both are set.
		effectImage.rectTransform.anchoredPosition = new Vector2(21f, 5f);
		if (ptr.trait.effectOnTop)
		{
			effectImage.rectTransform.anchoredPosition = new Vector2(8f, 12f);
		}
		if (ptr.trait.effectOnSide)
		{
			effectImage.rectTransform.anchoredPosition = new Vector2(10f, 4f);
			mainBImage.rectTransform.anchoredPosition = new Vector2(2f, -2f);
		}
		// After these two checks both icons always sit at the trait's offsetA and offsetB,
		// whatever positions were set above.
		if (ptr.trait.offsetA != mainAImage.rectTransform.anchoredPosition)
		{
			mainAImage.rectTransform.anchoredPosition = ptr.trait.offsetA;
		}
		if (ptr.trait.offsetB != mainBImage.rectTransform.anchoredPosition)
		{
			mainBImage.rectTransform.anchoredPosition = ptr.trait.offsetB;
		}
		if (ObjectUtils.NotNull(hover))
		{
			hover.Fed = ptr;
		}
		if (ObjectUtils.NotNull(agep))
		{
			agep.def = ptr.trait;
		}
		// Runs last so the localized "unknown" replaces any name or description set earlier.
		if (IsUnknown)
		{
			textUI.Text = Cat.Localization.LocalizationEngine.GetText("unknown");
		}
	}

	/// <summary>
	/// True only for cure traits whose target creature state has not been encountered; ptr must be
	/// set.
	/// </summary>
	public bool IsUnknown
	{
		get
		{
			if (ptr.trait is CuresCreatures_BuildingTrait curesCreatures_BuildingTrait && !curesCreatures_BuildingTrait.CSS(ptr.parameters).IsEncountered())
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Hides with SetActiveFast; the next SetTrait activates the object again.
	/// </summary>
	public void SetEmpty()
	{
		if (isEmpty)
		{
			return;
		}
		isEmpty = true;
		ptr = null;
		if ((bool)textUI)
		{
			textUI.Text = "";
		}
		mainAImage.sprite = SpritesHandler.Instance.emptySprite;
		mainAImage.ForceNativeSize();
		mainBImage.sprite = SpritesHandler.Instance.emptySprite;
		mainBImage.ForceNativeSize();
		effectImage.sprite = SpritesHandler.Instance.emptySprite;
		effectImage.ForceNativeSize();
		gridImage.sprite = SpritesHandler.Instance.emptySprite;
		gridImage.ForceNativeSize();
		crossImage.enabled = false;
		if (ObjectUtils.NotNull(hover))
		{
			hover.Fed = null;
		}
		if (ObjectUtils.NotNull(agep))
		{
			agep.def = null;
		}
		gameObject.SetActiveFast(choice: false);
	}

	/// <summary>
	/// When the name label is visible the tooltip shows only the description, otherwise the name
	/// becomes the title.
	/// </summary>
	public override void Enter()
	{
		if (HasTrait() && !IsUnknown)
		{
			if (nameGO != null && nameGO.activeInHierarchy)
			{
				Game.I.toolTipPopUp.StartHover(this, ptr.GetDescription(), "");
			}
			else
			{
				Game.I.toolTipPopUp.StartHover(this, ptr.GetPrettyName(permaDisabled: false), ptr.GetDescription());
			}
		}
	}

	public override void Exit()
	{
		Game.I.toolTipPopUp.StopHover_OnElement(this);
	}

	private Sprite GetBGSprite(TraitDefinition trait)
	{
		return trait.bgSprite;
	}

	private Sprite GetEffectSprite(TraitDefinition trait)
	{
		if (trait is BuildingTrait buildingTrait && buildingTrait.effectIconSprite != null)
		{
			return buildingTrait.effectIconSprite;
		}
		return SpritesHandler.Instance.emptySprite;
	}

	private Sprite GetGridSprite(TraitDefinition trait)
	{
		if (trait is BuildingTrait buildingTrait)
		{
			return SpritesHandler.Instance.GetGridSprite(buildingTrait);
		}
		return SpritesHandler.Instance.emptySprite;
	}

	public void ShowGridImage(bool choice)
	{
		showingGridImage = choice;
		gridImage.SetActive(choice);
	}

	public void ShowName(bool choice)
	{
		nameGO.SetActiveFast(choice);
	}

	public void SetError(bool choice)
	{
		errorBGImage.enabled = choice;
	}
}
