/*
 * Animates a ScrollRect over AnimTime seconds with ease-in (t squared) interpolation, either by
 * normalized position or by the content's anchored position. Each Move call starts a new coroutine
 * and does not stop earlier ones.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectSmoother : MonoBehaviour
{
	public float AnimTime = 0.15f;

	private ScrollRect _sr;

	private void Awake ()
	{
		_sr = GetComponent<ScrollRect> ();
	}

	public void MoveTo (Vector2 targetPos)
	{
		Cat.Debug.LogError ("Move scroll rect smoother to " + targetPos.ToString (), gameObject);
		StartCoroutine (MoveToCO (targetPos));
	}

	public IEnumerator MoveToCO (Vector2 targetPos)
	{
		float t = 0;
		float period = AnimTime;
		Vector2 startPos = _sr.normalizedPosition;
		while (t < 1)
		{
			// t grows by deltaTime / AnimTime, so 0.15 s at 60 fps takes about 9 frames. t can
			// pass 1 on the last step, so the assignment after the loop lands exactly on the
			// target.
			t += Time.deltaTime / period;
			float eased = t * t;
			_sr.normalizedPosition = Vector2.Lerp (startPos, targetPos, eased);
			yield return null;
		}
		_sr.normalizedPosition = targetPos;
	}

	public void MoveAnchoredTo (Vector2 targetPos)
	{
		StartCoroutine (MoveAnchoredToCO (targetPos));
	}

	public IEnumerator MoveAnchoredToCO (Vector2 targetPos)
	{
		float t = 0;
		float period = AnimTime;

		// Scrollbar sizes are captured before moving and reapplied every frame and at the end,
		// which holds both bars at their starting size while the content moves.
		Scrollbar hBar = _sr.horizontalScrollbar;
		float hBarSize = hBar != null ? hBar.size : 0;
		Scrollbar vBar = _sr.verticalScrollbar;
		float vBarSize = vBar != null ? vBar.size : 0;

		Vector2 startPos = _sr.content.anchoredPosition;
		while (t < 1)
		{
			t += Time.deltaTime / period;
			float eased = t * t;
			_sr.content.anchoredPosition = Vector2.Lerp (startPos, targetPos, eased);

			if (vBar != null)
				vBar.size = vBarSize;
			if (hBar != null)
				hBar.size = hBarSize;

			yield return null;
		}

		_sr.content.anchoredPosition = targetPos;
		if (vBar != null)
			vBar.size = vBarSize;
		if (hBar != null)
			hBar.size = hBarSize;
	}
}
