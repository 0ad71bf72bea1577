/*
 * Holds a scale's colours, sprites, gems and world feedback assets, plus helpers that map a signed
 * value or direction to the matching sprite, gem or colour. For sprites and gems, negative values
 * count as the good, lowering side, and zero or positive values as the bad side. Colours follow
 * the sign of the permanent threat, with the added threat breaking a zero tie. ApplyColor writes
 * the two scale colours into a particle system's start colour.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Cat;
using Cat.Localization;

/// <summary>
/// Each Scale Type (Heat, Food, Comfort) are the same across all planets, but their special "gems" 
/// +HEAT and -HEAT are different, and they fall in specific classes of resources.
///
/// We represent all these variants, and prepare them for serialization.
/// </summary>
public class ScaleDefinition : GameElementDefinition
{
    [Header("Scale")]
    public bool canBeDefendedAgainst = true;
    public bool isInternal;
    public EventClass eventClass;
    
    public Color plusColor;
    public Color minusColor;

    public Sprite goodSprite, badSprite, goodCommonSprite;
    public Sprite goodSpriteLarge, badSpriteLarge;

    public Sprite goodGemSprite, badGemSprite;
    public Vector2Int deltaEyeGood, deltaEyeBad;
    public Color colorEyeGood, colorEyeBad;

    public bool IsHeat;
    public bool IsCold;

    [Header("World Feedback")]
    public WorldColorData worldColor;
    public List<SpeakBalloonType> topics;
    public List<AnimChoice> bonusIdles;
    public List<AnimChoice> bonusWalks;
    public List<GameObject> worldProps;		
    public SpecialFX pipFX;
    private Color prevPlusColor;

    [Header("Gems")]
    public ResourceType riseGem;
    public ResourceType lowerGem;
    
    public int StartThreat;

    public override bool EncounteredWhenUnlocked => false;
    public override bool KnownWhenUnlocked => false;

    public override GameDefinitionType DefType => GameDefinitionType.ScaleDefinition;
    public override Sprite SpecificIcon => badSprite;

    public bool IsTemperature => IsHeat || IsCold;

    Sprite GetGoodSprite(bool isSmall)
    {
	if (!isSmall)
	{
	    return goodSpriteLarge;
	}
	return goodSprite;
    }

    Sprite GetBadSprite(bool isSmall)
    {
	if (!isSmall)
	{
	    return badSpriteLarge;
	}
	return badSprite;
    }
    
    /// <summary>
    /// The sign picks the side: v = -0.5 gives the good sprite, while 0 and above give the bad one.
    /// isSmall chooses between the small and large variants.
    /// </summary>
    public Sprite GetSpriteForValue(float v, bool isSmall = true)
    {
	return (v < 0 ? GetGoodSprite(isSmall) : GetBadSprite(isSmall));    
    }

    public Sprite GetGoodScaleForValue(float v, bool isSmall = true, bool useCommonIfAvailable=false)
    {
	return GetGoodSprite(isSmall);
    }
    public Sprite GetBadScaleForValue(float v, bool isSmall = true)
    {
	return GetBadSprite(isSmall);
    }
    
    public Sprite GetGemSpriteForLowering()
    {
	return GetGemSpriteForValue(-1);	    
    }
    
    public Sprite GetGemSpriteForRising()
    {
	return GetGemSpriteForValue(1);	    
    }

    public Sprite GetGemSpriteFromPositive(bool isPositive)
    {
	return GetGemSpriteForValue(isPositive ? 1 : -1);	    
    }
    /// <summary>
    /// Uses the same sign rule as the scale sprites, so lowering (-1) maps to the good gem sprite.
    /// </summary>
    Sprite GetGemSpriteForValue(float v)
    {
	return (v < 0 ? goodGemSprite : badGemSprite);	    
    }
    public ResourceType GetGemForLowering()
    {
	return GetGemForValue(-1);	    
    }
    
    public ResourceType GetGemForRising()
    {
	return GetGemForValue(1);	    
    }
    public ResourceType GetGemForValue(float v)
    {
	return (v < 0 ? lowerGem : riseGem);	    
    }
    
    
    public ResourceType GetGemFor(bool lowering)
    {
	return (lowering ? lowerGem : riseGem);	    
    }


    
    /// <summary>
    /// ScaleBalance clamps its actual value to this lower bound.
    /// </summary>
    public int Min => 0;
    protected override string TextSuffix => "s_";

    public Color CurrentColor
    {
	get
	{
	    return plusColor;
	}
    }
    public bool IsBadOnTheLeft(int value)
    {
	return true;
    }

    public string GetValuedPrettyName(bool plus)
    {
	return plus ?  LocalizationEngine.GetText("s_plus_" + name) : LocalizationEngine.GetText("s_minus_" + name);
    }
    /// <summary>
    /// Maps the direction from ScaleDirForThreats to plusColor, minusColor, or white for zero.
    /// </summary>
    public Color ColorForThreats(int permThreat, int addedThreat)
    {
	int dir = ScaleDirForThreats(permThreat, addedThreat);
	return (dir == 1 ? plusColor : (dir == -1 ? minusColor : Color.white));
    }

    /// <summary>
    /// The permanent threat decides whenever it is nonzero; only at exactly zero does the added
    /// threat's sign count. For example, (0, 3) gives 1, (-1, 5) gives -1 and (0, 0) gives 0.
    /// </summary>
    public int ScaleDirForThreats(int permThreat, int addedThreat)
    {
	return (permThreat > 0 || (permThreat == 0 && addedThreat > 0) ? 1 : (permThreat < 0 || (permThreat == 0 && addedThreat < 0) ? -1 : 0));
    }

    /// <summary>
    /// Skips the rebuild when the maximum gradient already holds exactly minusColor then plusColor,
    /// comparing colours only. Otherwise it builds a fixed-mode gradient where samples up to 0.5
    /// give minusColor and later ones give plusColor. Assigning startColor back through the main
    /// module applies it to the particle system.
    /// </summary>
    public void ApplyColor(ParticleSystem ps)
    {
	ParticleSystem.MainModule main = ps.main;
	ParticleSystem.MinMaxGradient colorGrad = main.startColor;
	if (colorGrad.gradientMax.colorKeys.Length == 2)
	{
	    if (colorGrad.gradientMax.colorKeys[0].color == minusColor && colorGrad.gradientMax.colorKeys[1].color == plusColor)
	    {
		return;
	    }
	}
	Gradient combined = new Gradient();
	combined.mode = GradientMode.Fixed;
	combined.colorKeys = new[]
	{
	    new GradientColorKey(minusColor, 0.5f), 
	    new GradientColorKey(plusColor, 1f)
	};
	colorGrad.gradientMax = combined;
	main.startColor = colorGrad;
    }

}
