using UnityEngine;
using UnityEngine.UI;

// The picture of a scale's class: its large good (top) and bad (bottom) sprites, a border, and the eye
// (animated by its sprite-swap animator, turned red through its material's cutoff).
public class ClassImageUI : GameUIElement
{
    public Image topClassImage;
    public Image botClassImage;
    public Image borderImage;
    public Image Eye;

    public ScaleDefinition Scale { get; private set; }

    public void AssignScale(ScaleDefinition scale)
    {
        Scale = scale;
        topClassImage.sprite = scale.goodSpriteLarge;
        botClassImage.sprite = scale.badSpriteLarge;
        if (Eye != null)
        {
            Eye.rectTransform.anchoredPosition = scale.deltaEyeGood;
            Eye.color = scale.colorEyeGood;
        }
    }

    public void PlayEyeAnimation(string animName)
    {
        Eye.GetComponent<SpriteSwapAnimator>().Play(animName);
    }

    public void SetCutoff(float v)
    {
        Eye.SetMaterialFloat("_Cutoff", v);
    }
}
