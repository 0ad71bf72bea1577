/*
 * Shows an up or down arrow for a change in value and animates it before hiding. A positive
 * difference uses the good sprite and rises from rest to deltaOffset; a negative one uses the bad
 * sprite and falls from deltaOffset back to rest; zero does nothing. Each call stops any running
 * animation first. The coroutine starts only while the object is active in the hierarchy, but Show
 * is called either way.
 */
using Cat;

using UnityEngine;
using UnityEngine.UI;

public class OutputArrowPopUp : GameUIElement
{
    public Image imageUI;

    public Sprite goodSprite;
    public Sprite badSprite;

	[Header("Animation")]
	public AnimationCurve curve;
	public float deltaOffset;
	public float period;

	public void ShowDifference(int difference)
    {
        if (difference > 0)
        {
            ShowGoodChange();
        }
        else if (difference < 0)
        {
            ShowBadChange();
        }
    }

    private void ShowGoodChange()
    {
        imageUI.sprite = goodSprite;
        Move(1);
	}

    private void ShowBadChange()
    {
        imageUI.sprite = badSprite;
        Move(-1);
	}


    private void Move(int dir)
    {
        StopAllCoroutines();
        Show();

        var localDelta = Vector3.zero + Vector3.up * deltaOffset;
        var zero = Vector3.zero;

        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(MoveLocalCO(pixelTransform, period, (dir == 1) ? zero : localDelta, (dir == 1) ? localDelta : zero, curve, Hide));
        }
    }
}
