/*
 * The sprite-based Assign overloads clear the inner icon and disconnect the agepedia, while the
 * definition-based ones link the page only for unlocked definitions. The number setters store the
 * shown value in number, and every text change retriggers a child content fitter when a subclass
 * asks for one.
 */
using System;
using System.Collections;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;

// An icon with a value beside it (a number, a factor, a percentage or a text): the building block of the
// resource pop-ups, the counters and the lists of definitions. Assigned a definition, it shows its icon,
// its name and connects its tooltip and agepedia page; clicking it calls OnClick.
public class ValuedIconUI : InteractableUIElement
{
    public Image iconUI;
    public Image iconUI2;
    public Image iconUI3;
    public Image dataBgImageUI;
    public TextUI textUI;
    public TextUI secondTextUI;
    public ActionButton actionButton;
    public bool useSpecificSpriteIfPossible = true;
    public int mainWidthWithPrefix;

    public Action OnClick;

    protected PulseColor enabledColor = PulseColor.GREEN;

    private float number;
    /// <summary>
    /// Searched among the children while it holds none.
    /// </summary>
    private Ref<ActualContentFitter> fitter;

    public float Number => number;
    public Transform IconTransform => iconUI != null ? iconUI.transform : transform;

    protected virtual bool NeedsFitter => false;

    protected override void OnEnable()
    {
        base.OnEnable();
        RefreshFitter();
    }

    public override void Activate()
    {
        OnClick?.Invoke();
    }

    #region Assign
    public void Assign(IGEDFeedback ged, ToggledInt value = default, LocKey text = default, LocKey tooltip = default,
        bool showBlack = false, bool connectToAgepedia = true, InfoType infoType = InfoType.Name, int textWidth = 0,
        bool keepText = false, bool skipLoc = false)
    {
        GameElementDefinition def = ged?.GDef;
        if (def != null && iconUI != null)
        {
            // iconUI2 and iconUI3 are passed by reference, so the helper may replace them.
            UIUtils.SetGameDefIcon(iconUI, ref iconUI2, ref iconUI3, def, useSpecificSpriteIfPossible, showBlack);
        }

        if (!keepText)
        {
            // Precedence: a given text, then a toggled value, then the definition's name; skipLoc
            // or a null definition leaves the text empty.
            if (text.Exists) SetText(text.Text);
            else if (value.toggled) SetNumber(value.value);
            else SetText(skipLoc || ged == null ? string.Empty : ged.GetPrettyName());
        }
        if (textWidth > 0 && textUI != null)
        {
            var tr = textUI.GetComponent<RectTransform>();
            if (tr != null) tr.sizeDelta = new Vector2(textWidth, tr.sizeDelta.y);
        }

        if (tooltip.Exists) autoTooltipText = tooltip.Text;

        // A locked definition gets the unknown tooltip instead of its agepedia link.
        if (ged == null || !connectToAgepedia) DisconnectAgepedia();
        else if (ged.IsUnlocked()) ConnectToAgepedia(ged, infoType);
        else SetUnknownTooltip(ged, infoType);
    }

    public void Assign(GameElementFeedback gef, InfoType infoType)
    {
        if (gef.ged != null)
        {
            // Shows the icon in colour and links the entry to its agepedia page.
            Assign(gef.ged, gef.value, gef.text, gef.tooltip, false, true, infoType);
        }
        else
        {
            // A feedback with no definition falls back to its plain icon, with no agepedia link.
            Assign(gef.Icon, gef.value, gef.text, gef.tooltip);
        }
        if (gef.innerSprite != null && iconUI2 != null)
        {
            iconUI2.AssignSprite(gef.innerSprite);
            iconUI2.enabled = true;
        }
        // A feedback with a text before its value takes the wider main width of its list.
        if (gef.text.Exists && mainWidthWithPrefix > 0 && RectTr != null)
        {
            RectTr.sizeDelta = new Vector2(mainWidthWithPrefix, RectTr.sizeDelta.y);
        }
    }

    public void Assign(Sprite sprite, ToggledInt value, LocKey text = default, LocKey tooltip = default)
    {
        SetIcon(sprite);
        // A null sprite hides the icon and the inner icon is always hidden, so a reused element
        // shows no leftover layer.
        if (iconUI != null) iconUI.enabled = sprite != null;
        if (iconUI2 != null) iconUI2.enabled = false;
        if (text.Exists) SetText(text.Text);
        else if (value.toggled) SetNumber(value.value);
        else SetText(string.Empty);
        if (tooltip.Exists) autoTooltipText = tooltip.Text;
        DisconnectAgepedia();
    }

    public void Assign(Sprite sprite)
    {
        Assign(sprite, default(ToggledInt));
    }

    public void Assign(Sprite sprite, int value)
    {
        Assign(sprite, new ToggledInt(true, value));
    }

    public void Assign(Sprite sprite, LocKey text)
    {
        Assign(sprite, default(ToggledInt), text);
    }

    /// <summary>Shows the icon of a kind of definition, named as its agepedia section.</summary>
    public void Assign(GameDefinitionType defType)
    {
        // The text key is "section_" followed by the enum name of defType.
        Assign(SpritesHandler.Instance.GetGameDefinitionSprite(defType), default(ToggledInt), new LocKey("section_" + defType));
    }

    public void AssignTitle(string iconName, string locKey)
    {
        AssignTitle(SpritesHandler.Instance.GetGeneralIcon(iconName), locKey);
    }

    public void AssignTitle(Sprite icon, string locKey)
    {
        SetIcon(icon);
        SetText(LocalizationEngine.GetText(locKey));
    }
    #endregion

    #region Icon and text
    public void SetIcon(Sprite sprite)
    {
        if (iconUI != null) iconUI.AssignSprite(sprite);
    }

    public void SetText(string s)
    {
        if (textUI == null) return;
        textUI.Text = s;
        RefreshFitter();
    }

    public void ShowText()
    {
        if (textUI != null) textUI.Show();
    }

    public void HideText()
    {
        if (textUI != null) textUI.Hide();
    }

    public void SetNumber(int n)
    {
        number = n;
        // Small non-negative numbers use the prebuilt strings of NumbersHelper when the table
        // covers them: 3 uses numbers[3] if the table has at least four entries, and -1 always
        // goes through ToString.
        SetText(NumbersHelper.numbers != null && n >= 0 && n < NumbersHelper.numbers.Length ? NumbersHelper.numbers[n] : n.ToString());
    }

    public void SetNumber(float n)
    {
        number = n;
        // "0.#" keeps at most one decimal: 3.0 shows as 3 and 1.5 as 1.5.
        SetText(n.ToString("0.#"));
    }

    public void SetNumberWithSign(int n)
    {
        number = n;
        // Zero shows without a sign and negatives keep their own minus: 3 gives "+3", -2 gives
        // "-2".
        SetText(n > 0 ? "+" + n : n.ToString());
    }

    public void SetFactor(float current, float total)
    {
        number = current;
        SetText($"{current}/{total}");
    }

    public void SetPercentage(float current, float total, float multiplier = 1f, bool clamp = true)
    {
        // A total of 0 or less gives 0% instead of dividing; 3 of 4 with multiplier 1 gives 75%,
        // and 5 of 4 clamps to 100% unless clamp is false.
        float p = total > 0 ? current / total * 100f * multiplier : 0f;
        if (clamp) p = Mathf.Clamp(p, 0f, 100f);
        number = p;
        // number keeps the unrounded percentage while the text shows it rounded.
        SetText(Mathf.RoundToInt(p) + "%");
    }

    /// <summary>Counts the text up (or down) from one number to another over the period.</summary>
    public IEnumerator ToNumberCO(TextUI text, int from, int to, float period)
    {
        // As in FromTo, a period of zero or less writes the start number once, then the final one.
        for (float t = 0; t < 1f; t += period > 0 ? Time.deltaTime / period : 1f)
        {
            text.Text = Mathf.RoundToInt(Mathf.Lerp(from, to, t)).ToString();
            yield return null;
        }
        text.Text = to.ToString();
        // number changes only at the end, so it reads the old value while the count runs.
        number = to;
    }

    private void RefreshFitter()
    {
        // An inactive element skips the fitter; OnEnable refreshes it once the element is shown
        // again.
        if (!NeedsFitter || !isActiveAndEnabled) return;
        if (fitter.isNull) fitter.Set(GetComponentInChildren<ActualContentFitter>());
        if (fitter.isSet) fitter.reference.Trigger();
    }
    #endregion

    #region States and feedback
    public void SetColorState(ColorState state)
    {
        // Does nothing before the game is ready, since the material comes from Game.I.
        if (!Game.Ready) return;
        Material mat = Game.I.materialHelper.GetUIMaterial(StatePulseColor(state));
        if (iconUI != null) iconUI.material = mat;
        if (dataBgImageUI != null) dataBgImageUI.material = mat;
    }

    public void SetTextColorState(ColorState state)
    {
        if (textUI == null) return;
        switch (state)
        {
            case ColorState.Good: textUI.color = Color.green; break;
            case ColorState.Bad: textUI.color = Color.red; break;
            case ColorState.Disabled:
            case ColorState.GrayedOut: textUI.color = Color.gray; break;
            default: textUI.color = Color.white; break;
        }
    }

    /// <summary>A cost the village can't pay is shown in the bad colour.</summary>
    public void SetAvailabilityState(bool available)
    {
        SetTextColorState(available ? ColorState.Default : ColorState.Bad);
    }

    public void SetUnclickable()
    {
        SetClickable(false);
    }

    private PulseColor StatePulseColor(ColorState state)
    {
        switch (state)
        {
            case ColorState.Good: return PulseColor.GREEN;
            case ColorState.Bad: return PulseColor.RED;
            case ColorState.Disabled: return PulseColor.GRAY;
            // Enabled uses a field rather than a fixed colour: green unless a subclass changes it.
            case ColorState.Enabled: return enabledColor;
            case ColorState.GrayedOut: return PulseColor.GRAYED_OUT;
            default: return PulseColor.BASE;
        }
    }

    public void Pulse(PulseType pulseType = PulseType.Neutral)
    {
        if (!isActiveAndEnabled || iconUI == null) return;
        PulseColor color = pulseType == PulseType.Correct ? PulseColor.GREEN : pulseType == PulseType.Error ? PulseColor.RED : PulseColor.WHITE;
        // One pulse over the default period that restores the original material, while the icon,
        // the data background and the element squash together.
        StartCoroutine(PulseMaterialCO(iconUI, color, PulseColor.NONE, 0f, 1, true));
        SquashIt(iconUI, dataBgImageUI);
    }
    #endregion
}
