using System;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Icon and number widget for a single resource. Each Set overload copies type, max, current and
/// delta into its own Resource held in fake_resource, which is created on first use, and then calls
/// Draw. Draw returns early once drawn is set, and it returns without redrawing when the sprite and
/// values match the last drawn ones; setters clear drawn to allow the next redraw. The text is
/// built in a fixed order: the base number format, then a reserve prefix, a delta suffix, a
/// multiplier or sign, and finally an unknown-output marker. Pool instances are clones of a prefab
/// loaded once from Resources.
/// </summary>
public class ResourcePopUp : ValuedIconUI
{
	public Image resourceTextBaseUI;
	protected Ref<Resource> fake_resource;
	public Image signIcon;
	public bool showMax;
	public bool showCurrent;
	[HideInInspector] public bool tmpShowOnlyMax = false;
	public bool prependSign;
	public bool multiplier;

	/// <summary>
	/// Loaded from Resources on the first GetPoolInstance call and reused for every clone after
	/// that.
	/// </summary>
	static ResourcePopUpPool poolInstancePrefab;

	public static ResourcePopUpPool GetPoolInstance()
	{
		if (poolInstancePrefab == null)
		{
			poolInstancePrefab = Resources.Load<GameObject>("ResourcePopUpPool").GetComponent<ResourcePopUpPool>();
		}

		var clone = poolInstancePrefab.Clone();
		// Clears the forced-sprite flag, the held resource, the icon and the text, so each clone
		// starts blank.
		clone.Reset();
		
		return clone;
	}

	public void Reset()
	{
		forcedSprite = false;
		fake_resource.Unset();
		iconUI.sprite = null;
		SetText("");

	}
	
	/// <summary>
	/// -1 means nothing drawn yet, so the first Draw always finds the values changed.
	/// </summary>
	float lastMax = -1;
	float lastCur = -1;
	int lastUnknownOutput = -1;
	
	GameElementDefinition overrideDef;
	bool drawn;
	int unknownOutput;

	public ResourceType ResourceType => !fake_resource.isNull ? fake_resource.reference.type : null;

	/// <summary>
	/// Reads the held copy, so it is valid only after one of the Set overloads has run.
	/// </summary>
	public int Current => fake_resource.reference.current;
	public int Max => fake_resource.reference.max;
	
	protected override bool NeedsFitter => true;

	public virtual void Set(Resource res, GameElementDefinition overrideDef = null, bool skipLoc = false)
	{
		this.overrideDef = overrideDef;

		if (fake_resource.isNull)
		{
			fake_resource.Set(new Resource());
		}

		fake_resource.reference.type = res.type;
		fake_resource.reference.max = res.max;
		fake_resource.reference.current = res.current;
		fake_resource.reference.delta = res.delta;
		drawn = false;
		
		// Every Set turns off the modified-value display.
		showModified = false;

		Show();
		Draw(skipLoc);
	}
	
	/// <summary>
	/// Both max and current become the container's available amount, and the held copy is then
	/// passed through the main Set.
	/// </summary>
	public void Set(ResourcesContainer c)
	{
		if (fake_resource.isNull)
		{
			fake_resource.Set(new Resource());
		}

		fake_resource.reference.type = c.ResourceType;
		fake_resource.reference.max = c.Available;
		fake_resource.reference.current = c.Available;

		Set(fake_resource.reference);
	}

	/// <summary>
	/// Shows a type with zero amounts; ResourceGroupUI uses this for the blank placeholder slot.
	/// </summary>
	public void Set(ResourceType t)
	{
		if (fake_resource.isNull)
		{
			fake_resource.Set(new Resource());
		}

		fake_resource.reference.type = t;
		fake_resource.reference.max = 0;
		fake_resource.reference.current = 0;
		fake_resource.reference.delta = 0;
		
		Set(fake_resource.reference);
	}

	public void SetMax(int new_max)
	{
		fake_resource.reference.SetMax(new_max);
		drawn = false;
		
		Draw();
	}

	public void SetCurrent(int new_current)
	{
		fake_resource.reference.SetCurrent(new_current);
		drawn = false;
		
		Draw();
	}
	
	public void SetCurrentAndMax(int new_current, bool skipDraw = false)
	{
		// Both values become the same number; with skipDraw the caller can redraw later, because
		// drawn is already cleared.
		fake_resource.reference.SetMax(new_current);
		fake_resource.reference.SetCurrent(new_current);
		drawn = false;
		
		if(!skipDraw)
			Draw();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Draw skips inactive objects, so enabling the object is when deferred text gets drawn.
		Draw();
	}

	public void Draw(bool skipLoc = false)
	{
		if (drawn) 
			return; // This can be called from many sources - Unity's OnValidate Update too (either in editor or just after performing a commit), so we only take the first call.
		
		if (fake_resource.isNull)
		{
			return;
		}

		// Returning here leaves drawn false, so the OnEnable call can draw later.
		if (!isActiveAndEnabled || hidden)
		{
			return;
		}

		var max = (float)fake_resource.reference.max;
		var cur = (float)fake_resource.reference.current;
		// Large values are shown in thousands: 2500 becomes 2.5 before the comparisons and
		// formatting below.
		if (max >= 1000)
			max = max / 1000f;
		if (cur >= 1000)
			cur = cur / 1000f;
		
		// Compares against the values and sprite last seen; lastMax and lastCur are updated even
		// when nothing changed.
		var somethingIsDirty = fake_resource.r.type.Juxtaposing().sprite != iconUI.sprite || Math.Abs(max - lastMax) > 0.01 || Math.Abs(cur - lastCur) > 0.01 || Math.Abs(unknownOutput - lastUnknownOutput) > 0.01;
		
		lastMax = max;
		lastCur = cur;

		if(!somethingIsDirty)
		{
			return;
		}
		
		// drawn is set only when the text is about to be rebuilt, so later calls return early
		// until a setter clears it.
		drawn = true;
		
		ConnectResourceToAgepedia(ResourceType, InfoType.Name);

		UpdateSprite(skipLoc);

		string t = "";
		var hasCurrentAndMax = showCurrent && !tmpShowOnlyMax;
		
		// Base text priority: min-max range, then current/max, then max alone, then current alone,
		// otherwise empty.
		if (showMinMax)
		{
			t = $"{minValue}-{maxValue}";
		}
		else if (showMax && hasCurrentAndMax)
		{
			t = $"{cur}/{max}";
		}
		else if (showMax)
		{
			if (max < 0)
			{
				Debug.LogError($"RESOURCE NAGATIVE - Something set max to {max}, fallback to 0. Resource is {fake_resource.r.name} at {name}", this.gameObject);
				max = 0;
			}
			
			// Looks up a preformatted string for the truncated value; a negative max is logged and
			// treated as 0.
			t = NumbersHelper.numbers[(int) max];
		}
		else if (hasCurrentAndMax)
		{
			if (cur < 0)
			{
				Debug.LogError($"RESOURCE NAGATIVE - Something set current to {cur}, fallback to 0. Resource is {fake_resource.r.name} at {name}", this.gameObject);
				cur = 0;
			}
			
			t = NumbersHelper.numbers[(int) cur];

		}
		else
		{
			t = string.Empty;
		}

		// Example with showMax and showCurrent set: current 2, max 5 gives "2/5", a nonzero delta
		// makes it "2/5+", and prependSign then gives "+2/5+".
		if (fake_resource.reference.IsDepletionReserve)
		{
			t = "x" + t;
		}

		if (fake_resource.reference.delta != 0)
		{
			t += "+";
		}
		
		if (multiplier)
		{
			// The multiplier replaces everything built so far: max 4 gives "x2" and max 3 gives
			// "x1.5".
			t = $"x{max * 50 / 100}";
		}
		else if (prependSign)
		{
			t = "+" + t;
		}
		
		if (unknownOutput > 0)
		{
			// One unknown output shows "X" and three show "3X"; this replaces the text when
			// current is 0 and is appended otherwise, as in "2/5+X".
			string unknownText = unknownOutput == 1 ? "X" : $"{unknownOutput}X";
			if (cur == 0)
			{
				t = unknownText;
			}
			else
			{
				t = t + "+" + unknownText;
			}
		}

		SetText(t);
	}

	/// <summary>
	/// Trait or class types link to their trait definition, creature types link to their creature
	/// definition, and any other type links to itself.
	/// </summary>
	public void ConnectResourceToAgepedia(ResourceType rType, InfoType infoType = InfoType.Name)
	{
		if (rType.IsTraitOrClass)
		{
			ConnectToAgepedia(rType.TraitDef, infoType);
		}
		else if (rType.IsCreature)
		{
			ConnectToAgepedia(rType.RelatedCreatureDefinition, infoType);
		}
		else
		{
			ConnectToAgepedia(rType, infoType);
		}
	}

	bool IsBlank => fake_resource.reference.type == Game.I.resourcesHandler.blankResourceType;

	private bool forcedSprite;
	void UpdateSprite(bool skipLoc)
	{
		// A sprite set by ForceSprite stays until Reset clears the flag.
		if (forcedSprite)
		{
			return;
		}
		
		iconUI.enabled = IsBlank;

		if (dataBgImageUI.NotNull())
		{
			dataBgImageUI.sprite = IsBlank ? SpritesHandler.Instance.resDataBGBlank : SpritesHandler.Instance.resDataBGBase;
		}
		
		iconUI.AssignSprite(fake_resource.r.type.Juxtaposing().sprite); 

		// Pool pop-ups keep their own icon color; other pop-ups show locked types in black.
		if (!(this is ResourcePopUpPool))
		{
			iconUI.color = fake_resource.reference.type.IsLocked() ? Color.black : Color.white;
		}

		if (iconUI2.NotNull())
		{
			iconUI2.enabled = false;
		}
		
		// An override definition re-assigns the display from that definition, preferring its own
		// sprite.
		if (overrideDef.NotNull())
		{
			useSpecificSpriteIfPossible = true;
			
			var usedDef = overrideDef;
			Assign(usedDef, default(ToggledInt), default(LocKey), default(LocKey), false, true, InfoType.Name, 0, false, skipLoc);
		}
	}

	/// <summary>
	/// Shows the sprite at its native size and stops UpdateSprite from replacing it until Reset.
	/// </summary>
	public void ForceSprite(Sprite sprite)
	{
		iconUI.sprite = sprite;
		iconUI.transform.localScale = Vector3.one;
		iconUI.ForceNativeSize();
		forcedSprite = true;
	}
	
	protected void FinalDestroy()
	{
		UnityEngine.Object.Destroy(gameObject);
	}
	
	public void Pulse(PulseColor color)
	{
		// Unity cannot start a coroutine on an inactive object, so pulses are skipped while
		// hidden.
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		// Clears any earlier pulse before starting a new one on the icon.
		ResetPulsing();

		StartCoroutine(PulseMaterialCO(iconUI, color, PulseColor.NONE, 0f, 1, true));
	}

	public void PulseError()
	{
		Pulse(PulseColor.RED);
	}

	public void PulseCorrect()
	{
		Pulse(PulseColor.GREEN);
	}

	public void ResetPulsing()
	{
		ResetPulseMaterial(iconUI);
	}


	public void SetTextColor(TextColor col)
	{
		textUI.color = ColorHelper.ColorFromTextColor(col);
	}
	
	public void SetTextColorGood()
	{
		SetTextColor(TextColor.GREEN);
	}
	
	public void SetTextColorBad()
	{
		SetTextColor(TextColor.RED);
	}
	
	public void SetTextColorWhite()
	{
		SetTextColor(TextColor.WHITE);
	}

	/// <summary>
	/// Maps green and red to the good and bad mini backgrounds; white and any other color use the
	/// default one.
	/// </summary>
	void SetTextBase(TextColor col)
	{
		var bgSprite = SpritesHandler.Instance.defaultMiniUI;

		switch (col)
		{
			case TextColor.GREEN:
				bgSprite = SpritesHandler.Instance.goodMiniUI;
				break;
			case TextColor.RED:
				bgSprite = SpritesHandler.Instance.badMiniUI;
				break;
			case TextColor.WHITE:
				bgSprite = SpritesHandler.Instance.defaultMiniUI;
				break;
		} 

		resourceTextBaseUI.sprite = bgSprite;
	}
	
	public void SetTextBaseGood()
	{
		SetTextBase(TextColor.GREEN);
	}
	
	public void SetTextBaseBad()
	{
		SetTextBase(TextColor.RED);
	}
	
	public void SetTextBaseNeutral()
	{
		SetTextBase(TextColor.WHITE);
	}

	/// <summary>
	/// drawn is not cleared here, so the marker only appears on the next Draw after some setter
	/// clears it.
	/// </summary>
	public void SetUnknownOutput(int value)
	{
		unknownOutput = value;
	}
	
	bool showMinMax = false;
	int minValue = 0;
	int maxValue = 0;
	public void SetMinMax(int min, int max)
	{
		// drawn is cleared but nothing is drawn yet; the next Draw shows "min-max" instead of
		// every other number format.
		showMinMax = true;
		minValue = min;
		maxValue = max;
		drawn = false;
	}
	
	public void HideMinMax() => showMinMax = false;

	
	bool showModified = false;
	int modified;
	
	public void ShowModifiedValue(int modified)
	{
		showModified = true;
		this.modified = modified;
		drawn = false;
	}
	
	public void HideModifiedValue() => showModified = false;
}
