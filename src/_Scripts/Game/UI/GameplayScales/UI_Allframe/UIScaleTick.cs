/*
 * Shows one tick on a gameplay scale. Activate records the on/off state and picks the gem sprite
 * for the threat type through SetType. It then either sets the gem's visibility at once or starts
 * AnimateChangeCO to squash the gem in or out. The running coroutine and the state it was heading
 * to are kept, so a later Activate can cut it short and settle the gem first.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIScaleTick : GameUIElement
{
    public Image bgImage;
    public Image gemImage;
    public Image highlightImage;
    public Image minusBarImage;

    public Sprite permanentValue;
    public Sprite flowValue;
    public Sprite flowApocValue;
    public Sprite temporaryValue;
    public Sprite gemValue;
    public Sprite bossValue;
    public Sprite seasonValue;

    public bool isLast;

    private ThreatType currentType = ThreatType.NONE;

    /// <summary>
    /// NONE leaves the current sprite in place, and an unlisted value throws. Flow and
    /// TemporaryMinus use the apocalypse sprite when isLast is set. Only TemporaryMinus turns the
    /// minus bar back on after Activate has cleared it.
    /// </summary>
    void SetType(ThreatType threatType)
    {
        currentType = threatType;
        switch (threatType)
        {
            case ThreatType.NONE:
                break;
            case ThreatType.Permanent:
                gemImage.sprite = permanentValue;
                break;
            case ThreatType.Flow:
                gemImage.sprite = isLast ? flowApocValue : flowValue;
                break;
            case ThreatType.Season:
                gemImage.sprite = seasonValue;
                break;
            case ThreatType.Temporary:
                gemImage.sprite = temporaryValue;
                break;
            case ThreatType.Gem:
                gemImage.sprite = gemValue;
                break;
            case ThreatType.Boss:
                gemImage.sprite = bossValue;
                break;
            case ThreatType.TemporaryMinus:
                gemImage.sprite = isLast ? flowApocValue : flowValue;
                minusBarImage.enabled = true;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(threatType), threatType, null);
        }
        gemImage.ForceNativeSize();
    }
    
    private bool wasActivating;
    private Coroutine runningCO;

    private bool activated;

    public void SetColor(Color c)
    {
        gemImage.color = c;
    }
    
    public void Activate(bool choice, ThreatType type = ThreatType.NONE, bool instant = false)
    {
        bool was = IsActivated;
        
        if (tr.parent.gameObject.activeInHierarchy) // Something weird with ScrollLayout... WHATEVER!
            instant = true;

        activated = choice;

        minusBarImage.enabled = false;
        // Must be computed before SetType, which overwrites currentType; after that the type
        // comparison would always be equal.
        bool needsToChange = was != IsActivated || type != currentType;
        SetType(type);
        
        if (runningCO != null)
        {
            // Puts the gem in the state the interrupted animation was heading to before that
            // animation is stopped.
            gemImage.enabled = wasActivating;
            StopCoroutine(runningCO);
        }
        
        if (instant || go.activeInHierarchy == false)
        {
            gemImage.enabled = activated;
            return;
        }
        
        if (needsToChange)
        {
            wasActivating = IsActivated;
            runningCO = StartCoroutine(AnimateChangeCO(IsActivated));
        }
    }

    /// <summary>
    /// Showing enables the gem and waits one frame before squashing. Hiding squashes first and
    /// keeps the gem visible for one squash period before disabling it.
    /// </summary>
    private IEnumerator AnimateChangeCO(bool activate)
    {
        if (activate)
        {
            gemImage.enabled = true;
            gemImage.ForceNativeSize();
            yield return null;
            Squash();
        }
        else
        {
            Squash();
            yield return new WaitForSeconds(GConfig.I.squashParams.squashPeriod);
            gemImage.enabled = false;
        }
    }

    public bool IsActivated => activated;
    
    void Squash()
    {
        StartCoroutine(SquashItCO(gemImage, bgImage));
    }
}
