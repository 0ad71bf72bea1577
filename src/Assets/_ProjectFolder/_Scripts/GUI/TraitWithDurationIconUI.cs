/*
 * Shows a trait's icon through the base TraitIconUI and writes its remaining duration in a number
 * label.
 */
using Cat;
using UnityEngine.UI;
using UnityEngine;

public class TraitWithDurationIconUI : TraitIconUI
{
    public TextUI numberTextUI;

    public void Assign(ParTraitWithDuration parTraitAndDuration)
    {
        Assign(parTraitAndDuration.trait);
        numberTextUI.Text = parTraitAndDuration.duration.ToString();
    }
}
