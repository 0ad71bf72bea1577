/*
 * On start, places the object at a random point on the main camera's screen and snaps it with
 * ViewGrid.Align.
 */
using UnityEngine;

public class RandomPosition : MonoBehaviour
{
	void Start ()
	{
		Vector3 screenPos = Vector3.zero;
		// The absolute value of a draw in [-1, 1] gives a fraction in [0, 1] of the screen width.
		screenPos.x = Mathf.Abs(CRandom.I.FloatRangeCosmetic()) * Game.I.MainCamera.pixelWidth;
		screenPos.y = Mathf.Abs(CRandom.I.FloatRangeCosmetic()) * Game.I.MainCamera.pixelHeight;

		Vector3 worldPos = Game.I.MainCamera.ScreenToWorldPoint(screenPos);

		transform.position = ViewGrid.Align(worldPos, true);
	}
}
