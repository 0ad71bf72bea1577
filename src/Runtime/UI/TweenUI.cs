/*
 * Moves a UI element's local position between two 2D points with a coroutine, driving x and y
 * through separate animation curves and snapping every position with ViewGrid.Align. Awake records
 * the starting local position, restores it and starts the motion. Show and Hide switch the object
 * on or off and start or stop the coroutine. The sign of animSpeed picks the direction: positive
 * runs t up from phase toward 1, otherwise t runs down from 1 - phase toward 0. With repeat set, t
 * wraps around instead of ending.
 */
using System.Collections;
using UnityEngine;

public class TweenUI : MonoBehaviour
{
	#region INSPECTOR SHOW
	[Header("Parameters")]
	public Vector2 from;
	public Vector2 to;
	public AnimationCurve curveIn;
	public AnimationCurve yCurve;
	public AnimationCurve curveOut;
	public float phase;
	public bool repeat = false;
	public float period;

	public float animSpeed = 1;

	#endregion

	#region FIELDS

	private Vector3 start;
	private Coroutine movementCo;

	private Vector3 smoothLocalPosition;

	#endregion

	#region AWAKE

	public void Awake()
	{
		start = transform.localPosition;
		ResetPosition();

		Show();
	}

	public void ResetPosition()
	{
		SetLocalPos(start);
	}

	#endregion

	#region HIDE SHOW

	public void Hide()
	{
		gameObject.SetActiveFast(false);
		StopIt();
	}

	public void Show()
	{
		gameObject.SetActiveFast(true);
		StartIt();
	}

	#endregion

	#region UPDATE

	private IEnumerator UpdateCO()
	{
		float t = animSpeed > 0 ? phase : 1f - phase;

		while (animSpeed > 0 ? t < 1f : t > 0f)
		{
			// Progress per frame is deltaTime / period scaled by animSpeed; with period 2,
			// animSpeed 1 and 60 fps, each frame adds about 0.0083, so one pass takes 2 seconds.
			t += Time.deltaTime / period * animSpeed;

			float x = LerpUnclamped(from.x, to.x, curveIn.Evaluate(t));
			float y = LerpUnclamped(from.y, to.y, yCurve.Evaluate(t));
			
			SetLocalPos(new Vector2(x, y));

			if(repeat && t > 1)
			{
				t -= 1;
			}
			else if(repeat && t < 0)
			{
				t += 1;
			}

			yield return null;
		}

		// A finished, non-repeating run lands exactly on the end point for its direction, because
		// the last step can overshoot 1 or 0.
		SetLocalPos(animSpeed > 0 ? to : from);
		movementCo = null;
	}

	#endregion

	#region EASINGS

	public static float LerpUnclamped(float a, float b, float t)
	{
		return t * b + (1.0f - t) * a;
	}

	public static Vector2 LerpUnclamped(Vector2 a, Vector2 b, float t)
	{
		return t * b + (1.0f - t) * a;
	}

	#endregion

	#region COROUTINE UTILS

	private void OnDisable()
	{
		// Unity stops a behaviour's coroutines when it is disabled, so the handle is cleared to
		// let StartIt launch a fresh one later.
		movementCo = null;
	}

	public void StartIt()
	{
		if (movementCo == null)
		{
			movementCo = StartCoroutine(UpdateCO());
		}
	}

	public void StopIt()
	{
		if (movementCo != null)
		{
			StopCoroutine(movementCo);
			movementCo = null;
		}
	}

	#endregion

	#region TRANSFORM EXT

	private void SetLocalPos(Vector3 p)
	{
		// The unsnapped position is kept in smoothLocalPosition, while the transform receives the
		// grid-aligned one.
		smoothLocalPosition = p;

		transform.localPosition = ViewGrid.Align(smoothLocalPosition, false);
	}

	#endregion
}
